/*
 * Plain serializable records for relics, shop offers and a sword's effect state. They hold data
 * only and have no methods.
 */
using System;
using System.Collections.Generic;

[Serializable]public sealed class ForgeRelic{public string id;public int rank;}
[Serializable]public sealed class ForgeOffer{public string id;public double price;public int cap;public bool sold;}
[Serializable]
public sealed class ForgeSwordEffects
{
    public int successStreak,holdStreak,successes;
    /// <summary>
    /// All of these counters start at 0.
    /// </summary>
    public int glove,knot,brace,star,hold,goldReceipt,temper,phoenix,coins,molds,elementUses,growthHolds,feverActivations,rageHolds,bellowsHits,cornerstoneUses,pearlUses,axleSuccesses,temperScars,damageGreatTickets,heldGreatLevels,kingHolds,kingTickets,stillHolds,oathDamages,normalHits,normalSuccesses,normalDamageCount,repairBank,lostLevels,damageCount,charge,spineLosses,retaliation,holdsTotal,diversityMask,diversityCount,alternating,milestones,oilHits,inheritedSuccess,relicRevision,royalLevels,chimeLevels,bronzeTickets,feverStartGrade,feverEndBonus;
    public double growthBase;
    public bool hasPreviousOutcome,threadReady,feverGlassUsed,starReady,diceReady;
    /// <summary>
    /// feverDuration starts at ForgeReworkRules.FeverDuration, and the other fever floats start at
    /// 0.
    /// </summary>
    public float feverDuration=ForgeReworkRules.FeverDuration,feverStarted,feverUntil,feverExtension;
    public double valueScale=1;
    /// <summary>
    /// The multipliers default to 1, so they change nothing until set, and peak starts at 320.
    /// </summary>
    public double multiplier=1,greatMultiplier=1,risk=1,peak=320;
    public double seedBase;
    /// <summary>
    /// NonSerialized fields, this flag and procs below, are left out when the state is serialized,
    /// so they are not carried with the rest.
    /// </summary>
    [NonSerialized]public bool duplicateRequested;
    public bool repairReady,wardArmed,spineShield;
    public string cloneParentStrike,lastCloneStrike,sharedUndo;
    [NonSerialized]public List<ForgeProc> procs=new List<ForgeProc>();
    public double baseBonus,flat;
    public bool candleArmed,chalkArmed,powderArmed,dustArmed,primed;
    public ForgeOutcome previousOutcome;
}
