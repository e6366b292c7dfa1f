using System;

// The record of cleared contracts, kept in the "contracts" save document.
[Serializable]
public sealed class ForgeContractHistory
{
    public int clears, bestRound;
    public double bestValue;
}
