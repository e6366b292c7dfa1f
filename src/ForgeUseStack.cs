/*
 * Serializable pair of an item id and its count.
 */
using System;

[Serializable] public sealed class ForgeUseStack { public string id; public int count; }
