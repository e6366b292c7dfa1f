/*
 * Static game economy for a forging loop. It parses balance data once from a JSON resource and
 * caches it. It turns campaign item ranks and per-sword effects into five-slot outcome weights,
 * indexed by ForgeOutcome cast to int. Chances converts those weights into per-mille odds with an
 * adjusted break share. Value computes a sword's worth from base, grade and multipliers. Apply
 * takes a rolled outcome: it primes and migrates the sword, updates counters, grades and procs,
 * then recomputes value, and returns an empty string on every path.
 */
using System;
using System.Linq;
using UnityEngine;

public static class ForgeEconomy
{
    /// <summary>
    /// Cached parse result; null before the first read of Data and after Reload.
    /// </summary>
    static ForgeEconomyData data;

    /// <summary>
    /// Parses the "Forge/Economy" text asset on first access; later reads return the same object
    /// until Reload clears it.
    /// </summary>
    public static ForgeEconomyData Data => data ?? (data = JsonUtility.FromJson<ForgeEconomyData>(
        Resources.Load<TextAsset>("Forge/Economy").text));

    /// <summary>
    /// Linear search returning the first item whose id matches, or the type's default when none
    /// does.
    /// </summary>
    public static ForgeItemDefinition Item(string id) =>
        Array.Find(Data.items, i => i.id == id);

    /// <summary>
    /// Halves round away from zero: 2.5 becomes 3 and -2.5 becomes -3, not the even neighbour.
    /// </summary>
    public static double Round(double value) => Math.Round(value, MidpointRounding.AwayFromZero);

    public static bool Deferred(string id) => id == "ledger" || id == "safe" || id == "patchbag"
        || id == "burial";

    /// <summary>
    /// Negative values count as 0 and negative amounts as nothing. The sum is done in long, so
    /// Increment(int.MaxValue, 5) stays at int.MaxValue instead of wrapping, and Increment(-3)
    /// gives 1.
    /// </summary>
    public static int Increment(int value, int amount = 1) =>
        (int)Math.Min(int.MaxValue, Math.Max(0L, value) + Math.Max(0, amount));

    /// <summary>
    /// Listed ids weigh 1.75 in rounds 2 to 6 and the second list weighs 0.45 from round 8 on.
    /// Every other id, and rounds 0, 1 and 7, weigh 1.
    /// </summary>
    public static double OfferWeight(string id, int round)
    {
        if (round >= 2 && round <= 6 && (id == "seal" || id == "rivet" || id == "shard"
            || id == "holy" || id == "repair" || id == "insurance")) return 1.75;
        if (round >= 8 && (id == "coin" || id == "mold" || id == "apron" || id == "wax"
            || id == "firstseal" || id == "coal" || id == "token")) return .45;
        return 1;
    }

    /// <summary>
    /// Yields 0 unless the campaign holds exactly five ossuary slots; negative counts read as 0.
    /// outcome is used as an index, so it must be 0 to 4.
    /// </summary>
    public static int RunTickets(ForgeCampaign r, int outcome) =>
        r.ossuaryTickets == null || r.ossuaryTickets.Length != 5 ? 0
            : Math.Max(0, r.ossuaryTickets[outcome]);

    /// <summary>
    /// One-way upgrade for swords below relicRevision 3. It doubles brace with a cap of 6 (2
    /// becomes 4, 4 becomes 6). If the sword has struck and its last result was not Break, it seeds
    /// the previous-outcome memory. Stamping revision 3 makes later calls no-ops.
    /// </summary>
    public static void MigrateSword(ForgeSword sword)
    {
        var e = sword.effects;
        if (e.relicRevision >= 3) return;
        e.brace = (int)Math.Min(6, Math.Max(0L, e.brace) * 2L);
        if (sword.strikes > 0 && sword.lastOutcome != ForgeOutcome.Break)
        {
            e.hasPreviousOutcome = true;
            e.previousOutcome = sword.lastOutcome;
        }
        e.relicRevision = 3;
    }

    public static void Reload() { data = null; }
    /// <summary>
    /// Effective grade ceiling is the smaller of the balance entry's maxGrade and the global config
    /// cap.
    /// </summary>
    public static int GradeCap(ForgeEnhancementBalance b) => Math.Min(b.maxGrade, Data.config.maxForgeGrade);
    public static double[] Deck(ForgeCampaign r)
    {
        var tickets = new double[5];
        FillDeck(r, tickets);
        return tickets;
    }

    /// <summary>
    /// Base ticket counts per outcome slot from campaign ranks. With no ranks the slots are 9, 2,
    /// 5, 12, 2; sicklehammer flattens slots 0, 1, 3 and 4 to 5. Slot 0 never drops below 1 and
    /// slots 1 and 2 never below 0; for example rivet rank 2 gives max(1, 9 - 4) = 5.
    /// </summary>
    public static void FillDeck(ForgeCampaign r, double[] tickets)
    {
        bool sickle = r.Rank("sicklehammer") > 0;
        tickets[0] = Math.Max(1, (sickle ? 5 : 9) - 2 * r.Rank("rivet") + 3 * r.Rank("butterfingers"));
        tickets[1] = Math.Max(0, (sickle ? 5 : 2)
            - r.Rank("mallet") + 2 * r.Rank("thorn") + 3 * r.Rank("deeppearl"));
        tickets[2] = Math.Max(0, 5 - 2 * r.Rank("file") + 2 * r.Rank("hold")
            + 3 * r.Rank("patience") - 2 * r.Rank("thorn") + 6 * r.Rank("eternalseed"));
        tickets[3] = (sickle ? 5 : 12) + 4 * r.Rank("nail") + 2 * r.Rank("file")
            + r.Rank("mallet") + 6 * r.Rank("royalnail") + Math.Max(0, r.ossuarySuccessTickets);
        tickets[4] = (sickle ? 5 : 2) + 5 * r.Rank("butterfingers") + 2 * r.Rank("pin")
            + r.Rank("spark") + 4 * r.Rank("oracledie")
            + (r.Rank("grudge") > 0 ? Math.Max(0, r.grudgeTickets) : 0)
            + Math.Max(0, r.mourningGreatTickets);
        // Ossuary run tickets are added after the floors, so they always land in full.
        for (int i = 0; i < 5; i++) tickets[i] += RunTickets(r, i);
    }

    /// <summary>
    /// Risk multiplier at most 1. Brace cuts 3% per point up to 6 points (floor 0.82), and repair
    /// cuts 15% per temper scar up to 4 (floor 0.40). Brace 4 with 2 scars gives 0.88 × 0.70 =
    /// 0.616; null effects give 1.
    /// </summary>
    static double SwordRisk(ForgeSwordEffects e, ForgeCampaign r) =>
        e == null ? 1
            : (r.Rank("brace") > 0 ? Math.Max(.82, 1 - .03 * Math.Clamp(e.brace, 0, 6)) : 1)
            * (r.Rank("repair") > 0 ? Math.Max(.40, 1 - .15 * Math.Clamp(e.temperScars, 0, 4)) : 1);

    /// <summary>
    /// Turns the break-curve rate at the clamped grade into odds scaled by 21/9. A rate of 0.10
    /// gives 0.10 / 0.90 × 21 / 9 ≈ 0.259.
    /// </summary>
    public static double Danger(int grade)
    {
        double[] curve = Data.config.breakCurve;
        double rate = curve[Math.Clamp(grade, 0, curve.Length - 1)];
        return rate / (1 - rate) * 21.0 / 9.0;
    }

    public static ForgeChances Chances(int grade, ForgeCampaign r,
        double swordRisk = 1, bool fever = false) =>
        Chances(grade, r, swordRisk, fever, null);

    /// <summary>
    /// A null sword counts as grade 0, risk 1 and no effects. A sword with charge 10 or more is
    /// treated as in fever, the same rule FillTicketDeck uses.
    /// </summary>
    public static ForgeChances Chances(ForgeSword s, ForgeCampaign r, bool fever = false) =>
        Chances(s == null ? 0 : s.grade, r, s == null ? 1 : SwordRisk(s.effects, r),
            fever || (s != null && s.effects.charge >= 10), s != null ? s.effects : null);

    /// <summary>
    /// Builds the sword deck and trims risk for armed star (×0.60) and thread (×0.80). It then sets
    /// the break weight so break takes a chosen share of the deck, and rounds all five slots to
    /// per-mille values summing to exactly 1000.
    /// </summary>
    static ForgeChances Chances(int grade, ForgeCampaign r, double risk, bool fever,
        ForgeSwordEffects e)
    {
        var w = new double[5];
        FillSwordDeck(grade, r, e, fever, w);
        if (e != null)
        {
            if (e.starReady && r.Rank("star") > 0) risk *= .60;
            if (e.threadReady && r.Rank("thread") > 0) risk *= .80;
        }
        // Slot 0 is scaled by the grade's danger before its raw share is measured.
        w[0] *= Danger(grade);
        double others = w.Skip(1).Sum();
        // Target break share is the danger-weighted share times clamped risk, times 0.90 with
        // seal, times 0.75 with tongs at grade 6 or more.
        double ratio = w[0] / (w[0] + others) * Math.Clamp(risk, 0, 1)
            * (r.Rank("seal") > 0 ? .90 : 1) * (grade >= 6 && r.Rank("tongs") > 0 ? .75 : 1);
        // Solves w0 / (w0 + others) = ratio. For others 21 and ratio 0.2, w0 = 21 × 0.2 / 0.8 =
        // 5.25, and 5.25 / 26.25 = 0.2. The 1e-12 floor keeps a ratio of 1 from dividing by zero.
        w[0] = ratio <= 0 ? 0 : others * ratio / Math.Max(1e-12, 1 - ratio);
        // Overrides run after the risk math, so fever, candle and powder replace whatever break
        // weight was just computed.
        ApplyDeckOverride(e, fever, w);
        double total = w.Sum();
        var perMille = new int[5]; var remainder = new double[5];
        for (int i = 0; i < 5; i++)
        {
            double scaled = w[i] / total * 1000;
            perMille[i] = (int)Math.Floor(scaled); remainder[i] = scaled - perMille[i];
        }
        // Largest-remainder rounding with ties going to the lower index. Scaled 333.4, 333.3,
        // 333.3 floor to 999, and the spare point goes to index 0.
        foreach (int index in Enumerable.Range(0, 5)
            .OrderByDescending(i => remainder[i]).ThenBy(i => i).Take(1000 - perMille.Sum())) perMille[index]++;
        return new ForgeChances(perMille);
    }

    /// <summary>
    /// Gives the raw weights that Chances starts from, without the danger or risk rescaling,
    /// written into the caller's array.
    /// </summary>
    public static void FillTicketDeck(ForgeSword s, ForgeCampaign r, bool fever, double[] tickets)
    {
        var e = s != null ? s.effects : null;
        fever = fever || (s != null && s.effects.charge >= 10);
        FillSwordDeck(s == null ? 0 : s.grade, r, e, fever, tickets);
        ApplyDeckOverride(e, fever, tickets);
    }

    /// <summary>
    /// Adds sword-specific tickets on top of the campaign deck; order matters here. Obsidian (grade
    /// 8 or more) moves up to 2 from slot 3 to slot 4, and oil moves up to 2 from slot 1 to slot 3.
    /// </summary>
    static void FillSwordDeck(int grade, ForgeCampaign r, ForgeSwordEffects e, bool fever, double[] w)
    {
        FillDeck(r, w);
        if (fever) w[4] += 6 * r.Rank("perfectcore");
        if (grade >= 8 && r.Rank("obsidian") > 0)
        {
            double moved = Math.Min(2, w[3]); w[3] -= moved; w[4] += moved;
        }
        if (e != null)
        {
            w[3] += Math.Clamp(e.inheritedSuccess, 0, 4);
            if (r.Rank("royalseal") > 0) w[4] += Math.Clamp(e.damageGreatTickets, 0, 8);
            if (r.Rank("kingcup") > 0) w[4] += Math.Max(0, e.kingTickets);
            if (r.Rank("gear") > 0) w[3] += Math.Max(0, e.bronzeTickets);
            if (e.oilHits > 0)
            {
                double moved = Math.Min(2, w[1]); w[1] -= moved; w[3] += moved;
            }
            if (e.diceReady && r.Rank("dice") > 0) w[4] += 3;
            // Chalk doubles slot 4 after every earlier addition to it, including dice and king
            // tickets.
            if (e.chalkArmed) w[4] *= 2;
            if (e.hasPreviousOutcome && e.previousOutcome == ForgeOutcome.Hold && r.Rank("thirdeye") > 0) w[3] += 4;
        }
    }

    /// <summary>
    /// Priority is fever, then candle, then powder, and each returns or ends the method. Fever only
    /// zeroes slot 0. Candle leaves the Hold slot alone at 1. Powder folds slots 0 to 2 into slot 0
    /// and slots 3 to 4 into slot 4.
    /// </summary>
    static void ApplyDeckOverride(ForgeSwordEffects e, bool fever, double[] w)
    {
        if (fever) { w[0] = 0; return; }
        if (e != null && e.candleArmed) { for (int i = 0; i < 5; i++) w[i] = i == (int)ForgeOutcome.Hold ? 1 : 0; return; }
        if (e != null && e.powderArmed)
        {
            w[0] = w[0] + w[1] + w[2]; w[4] = w[3] + w[4]; w[1] = w[2] = w[3] = 0;
        }
    }

    /// <summary>
    /// Unscaled worth: base is doubled for worldTree, seafood or funerary swords, the three bonuses
    /// are added, and the sum is multiplied by gradeMultiplier to the grade. Base 100, multiplier
    /// 1.5 and grade 2 give 225.
    /// </summary>
    static double Basis(ForgeSword s, ForgeEnhancementBalance b, int grade) =>
        (b.baseValue * (s.worldTree || s.seafood || s.funerary ? 2 : 1) + s.effects.baseBonus
            + s.effects.seedBase + s.effects.growthBase)
        * Math.Pow(b.gradeMultiplier, grade);

    /// <summary>
    /// Adds flat after the grade scaling, applies all three multipliers, clamps to 0 to 1e100, then
    /// rounds.
    /// </summary>
    public static double Value(ForgeSword s, ForgeEnhancementBalance b)
    {
        var e = s.effects;
        return Round(Math.Min(1e100, Math.Max(0,
            (Basis(s, b, s.grade) + e.flat) * e.multiplier * e.greatMultiplier * e.valueScale)));
    }

    /// <summary>
    /// Skips null and broken swords. It recomputes rank-derived bonuses and zeroes counters for
    /// items the campaign no longer holds. It then refreshes risk and value; peak only ever rises.
    /// </summary>
    public static void RefreshValue(ForgeSword s, ForgeCampaign r, ForgeEnhancementBalance b)
    {
        if (s == null || s.broken) return;
        MigrateSword(s);
        var e = s.effects;
        // Coal rank 1 with hearth rank 1 and 3 tributes gives 80 + 60 = 140.
        e.baseBonus = 80 * r.Rank("coal") + 20.0 * Math.Max(0, r.successfulTributes) * r.Rank("hearth");
        // Multipliers stack, so thorn and token together give 1.10 × 1.15 = 1.265.
        e.valueScale = (r.Rank("thorn") > 0 ? 1.10 : 1) * (r.Rank("token") > 0 ? 1.15 : 1)
            * (s.grade >= 8 && r.Rank("blackstone") > 0 ? 1.30 : 1)
            * (s.grade >= 12 && r.Rank("dragonseal") > 0 ? 1.50 : 1);
        if (r.Rank("repair") == 0) e.repairBank = 0;
        if (r.Rank("royalseal") == 0) e.retaliation = 0;
        if (r.Rank("royalseal") == 0) e.damageGreatTickets = 0;
        if (r.Rank("still") == 0) e.stillHolds = 0;
        if (r.Rank("oath") == 0) e.oathDamages = 0;
        if (r.Rank("rage") == 0) e.rageHolds = 0;
        if (r.Rank("spine") == 0) { e.spineLosses = 0; e.spineShield = false; }
        if (r.Rank("star") == 0) e.starReady = false;
        if (r.Rank("dice") == 0) e.diceReady = false;
        if (r.Rank("bellows") == 0) e.bellowsHits = 0;
        if (r.Rank("endlessaxle") == 0) e.axleSuccesses = 0;
        e.risk = SwordRisk(e, r);
        s.value = Value(s, b);
        e.peak = Math.Max(e.peak, s.value);
    }

    /// <summary>
    /// Grade and charge are captured before migration and grants so the returned proc can report
    /// what rose. Returns null when neither grade nor charge increased.
    /// </summary>
    public static ForgeProc PrimeSword(ForgeSword s, ForgeCampaign r, ForgeEnhancementBalance b)
    {
        int grade = s.grade, charge = s.effects.charge;
        MigrateSword(s);
        var e = s.effects;
        // Only an unprimed, unstruck grade-0 sword claims the campaign's stored inheritance. Each
        // pool is zeroed once consumed, so a later sword cannot claim it again.
        if (!e.primed && s.strikes == 0 && s.grade == 0)
        {
            e.primed = true;
            if (r.inheritGrade > 0 && (r.Rank("holy") > 0 || r.Rank("dawnsheath") > 0))
            { s.grade = Math.Min(GradeCap(b), r.inheritGrade); r.inheritGrade = 0; }
            if (r.inheritanceChargeGrant > 0 && (r.Rank("holy") > 0 || r.Rank("dawnsheath") > 0))
            { e.charge = Math.Max(e.charge, Math.Min(10, r.inheritanceChargeGrant)); r.inheritanceChargeGrant = 0; }
            if (r.inheritFlat > 0 && r.Rank("tooth") > 0) { e.flat += r.inheritFlat; r.inheritFlat = 0; }
            if (r.inheritSuccess > 0 && r.Rank("tooth") > 0)
            { e.inheritedSuccess = Math.Clamp(r.inheritSuccess, 0, 4); r.inheritSuccess = 0; }
        }
        RefreshValue(s, r, b);
        int gradeGain = s.grade - grade, chargeGain = e.charge - charge;
        if (gradeGain <= 0 && chargeGain <= 0) return null;
        string item = r.Rank("holy") > 0 ? "holy" : "dawnsheath";
        string text = gradeGain <= 0 ? ForgeLocalization.F("proc.inheritance_charge", chargeGain)
            : chargeGain > 0 ? ForgeLocalization.F("proc.inheritance", gradeGain, chargeGain)
            : ForgeLocalization.F("proc.inheritance_grade", gradeGain);
        // secondaryItem is set only when the campaign holds both holy and dawnsheath.
        return new ForgeProc(item, text, s.value, s.value)
        { secondaryItem = r.Rank("holy") > 0 && r.Rank("dawnsheath") > 0 ? "dawnsheath" : null };
    }

    /// <summary>
    /// Needs an unbroken sword with full charge that is not already in fever. It spends all charge,
    /// and duration grows by 2 per everwick rank and 1 per redglass rank.
    /// </summary>
    public static bool StartFever(ForgeSword s, ForgeCampaign r, float now)
    {
        var e = s.effects;
        if (s.broken || e.charge < 10 || ForgeReworkRules.Fever(e, now)) return false;
        e.charge = 0; e.feverStarted = now; e.feverExtension = 0;
        e.feverDuration = ForgeReworkRules.FeverDuration + 2 * r.Rank("everwick") + 1f * r.Rank("redglass");
        e.feverUntil = now + e.feverDuration; e.feverGlassUsed = false;
        e.feverStartGrade = s.grade; e.feverEndBonus = 0; e.bellowsHits = 0;
        e.feverActivations++; r.feverEvents++; return true;
    }

    public static bool FinishFever(ForgeSword s, ForgeCampaign r,
        ForgeEnhancementBalance b, float now)
    {
        var e = s.effects;
        // feverUntil of 0 means no fever is running; otherwise this waits until the end time has
        // passed.
        if (e.feverUntil <= 0 || now < e.feverUntil) return false;
        e.feverUntil = 0; e.bellowsHits = 0; e.feverEndBonus = 0;
        if (!s.broken && r.Rank("headless") > 0)
        {
            int before = s.grade;
            AddGrade(s, b, "headless", 1);
            s.value = Value(s, b);
            e.peak = Math.Max(e.peak, s.value);
            // Records the grades headless actually added, which is 0 when the sword is already at
            // the cap.
            e.feverEndBonus = s.grade - before;
        }
        return true;
    }

    /// <summary>
    /// Callers must capture before prior to mutating; the after value is recomputed here.
    /// </summary>
    static void Proc(ForgeSword s, string id, string text, double before, ForgeEnhancementBalance b) =>
        s.effects.procs.Add(new ForgeProc(id, text, before, Value(s, b)));

    /// <summary>
    /// Equal before and after values mark informational procs, which IsValueProc then ignores.
    /// </summary>
    static void StateProc(ForgeSword s, string id, string text, ForgeEnhancementBalance b)
    {
        double value = Value(s, b);
        s.effects.procs.Add(new ForgeProc(id, text, value, value));
    }

    static void AddGrade(ForgeSword s, ForgeEnhancementBalance b, string id, int count)
    {
        double before = Value(s, b);
        int old = s.grade;
        // Adds in long, ignores negative counts and caps at GradeCap; a proc is logged only if the
        // grade really rose.
        s.grade = (int)Math.Min(GradeCap(b), (long)s.grade + Math.Max(0, count));
        if (s.grade > old) Proc(s, id, "+" + (s.grade - old), before, b);
    }

    static void Flat(ForgeSword s, ForgeEnhancementBalance b, string id, double amount)
    {
        double before = Value(s, b);
        var e = s.effects;
        // Divides by the current multipliers so the final value rises by about amount. With
        // multipliers 2, 1 and 1.1, 140 adds 140 / 2.2 ≈ 63.6 to flat.
        e.flat += amount / (e.multiplier * e.greatMultiplier * e.valueScale);
        Proc(s, id, "+" + ForgeEnhancementBalance.Money(amount) + " G", before, b);
    }

    static void Multiply(ForgeSword s, ForgeEnhancementBalance b, string id, double scale)
    {
        double before = Value(s, b);
        s.effects.multiplier *= scale;
        // Invariant formatting with up to three decimals, so 1.06 shows as "×1.06" in any locale.
        Proc(s, id, "×" + scale.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture), before, b);
    }

    static void BaseGrowth(ForgeSword s, ForgeEnhancementBalance b, string id, double amount)
    {
        // growthBase sits inside Basis, so unlike Flat it is later scaled by the grade multiplier.
        double before = Value(s, b); s.effects.growthBase += amount;
        Proc(s, id, "+" + ForgeEnhancementBalance.Money(amount) + " G", before, b);
    }

    /// <summary>
    /// A value proc needs an item and a raised value. Its text must either not start with "+"
    /// (multiplier procs) or end with " G" (money procs). Grade procs like "+1" and the empty-item
    /// outcome proc are excluded.
    /// </summary>
    static bool IsValueProc(ForgeProc p) =>
        !string.IsNullOrEmpty(p.item) && p.after > p.before && !p.text.StartsWith("+")
        || (!string.IsNullOrEmpty(p.item) && p.after > p.before && p.text.EndsWith(" G"));

    static void RollDuplicate(ForgeSword s, ForgeCampaign r,
        ForgeEnhancementBalance b, Func<double> random)
    {
        // With twinseal there is a 2% chance per call, assuming random returns values in [0, 1).
        if (r.Rank("twinseal") > 0 && random() < .02)
        {
            s.effects.duplicateRequested = true;
            Proc(s, "twinseal", ForgeLocalization.T("ui.duplicated", "복제"), s.value, b);
        }
    }

    public static string Apply(ForgeSword s, ForgeOutcome raw, ForgeCampaign r,
        ForgeEnhancementBalance b, Func<double> random, bool inFever = false)
    {
        if (s.broken) return "";
        PrimeSword(s, r, b);
        // Per-strike outputs are cleared so procs and the duplicate flag describe only this
        // strike.
        var e = s.effects; e.procs.Clear(); e.duplicateRequested = false; e.lastCloneStrike = null;
        double before = s.value; int grade = s.grade;
        bool hadPrevious = e.hasPreviousOutcome;
        ForgeOutcome previous = e.previousOutcome;
        // Ward and dust are read, then every one-shot flag is disarmed, so each applies to a
        // single strike.
        bool ward = e.wardArmed, dust = e.dustArmed;
        e.wardArmed = false; e.dustArmed = false; e.starReady = false; e.threadReady = false;
        e.diceReady = false; e.chalkArmed = false;
        if (!inFever) { e.candleArmed = false; e.powderArmed = false; e.normalHits++;
            // Outside fever, charge gains 1, plus 2 per locket rank on the sword's first strike,
            // capped at 10; locket rank 1 on a first strike gives +3.
            e.charge = Math.Min(10, e.charge + 1 + (s.strikes == 0 ? 2 * r.Rank("locket") : 0)); }
        if (e.oilHits > 0) e.oilHits--;
        s.strikes++;
        var outcome = raw;
        bool spineConverted = false;
        // For a break, ward cancels it outright without touching last-outcome memory. Otherwise
        // the first available of cornerstone (once per sword), insurance (once per campaign) or a
        // spine shield turns it into Damage. Failing those, phoenix saves the sword once at ×0.60
        // value, and anything left is a real break.
        if (raw == ForgeOutcome.Break)
        {
            e.holdStreak = e.successStreak = e.alternating = e.diversityCount = e.diversityMask = 0;
            if (ward)
            {
                Proc(s, "ward", ForgeLocalization.T("ui.d181d90834", null), before, b);
                RollDuplicate(s, r, b, random); return "";
            }
            if (r.Rank("cornerstone") > 0 && e.cornerstoneUses == 0)
            {
                e.cornerstoneUses++; outcome = ForgeOutcome.Damage;
                Proc(s, "cornerstone", ForgeLocalization.T("ui.5978e75e06", null), before, b);
            }
            else if (r.Rank("insurance") > 0 && !r.insured)
            {
                r.insured = true; outcome = ForgeOutcome.Damage;
                Proc(s, "insurance", ForgeLocalization.T("ui.5978e75e06", null), before, b);
            }
            else if (r.Rank("spine") > 0 && e.spineShield)
            {
                e.spineShield = false; outcome = ForgeOutcome.Damage; spineConverted = true;
                Proc(s, "spine", ForgeLocalization.T("ui.5978e75e06", null), before, b);
            }
            else
            {
                if (r.Rank("phoenix") > 0 && e.phoenix == 0)
                {
                    e.phoenix = 1; Multiply(s, b, "phoenix", .60); s.value = Value(s, b);
                    RollDuplicate(s, r, b, random); return "";
                }
                r.brokenSwords++;
                // Funeral claims are limited to two per campaign and need grade 7 or more.
                if (s.grade >= 7 && r.Rank("funeralledger") > 0 && r.funeralClaims < 2)
                {
                    r.funeralClaims++; r.funeralPending++;
                    e.procs.Add(new ForgeProc("funeralledger", ForgeLocalization.T("notice.funeral_reserved", null), before, before));
                }
                if (s.grade > 0)
                {
                    if (r.Rank("grudge") > 0) r.grudgeTickets = Increment(r.grudgeTickets, s.grade);
                    // Integer math: grade 10 with holy rank 1 gives 10 × 30 / 100 = 3, and with
                    // both items 7. Only the largest pending inheritance is kept.
                    int inherit = s.grade * (30 * r.Rank("holy") + 40 * r.Rank("dawnsheath")) / 100;
                    r.inheritGrade = Math.Max(r.inheritGrade, inherit);
                    if (inherit > 0)
                        r.inheritanceChargeGrant = Math.Max(r.inheritanceChargeGrant,
                            3 * r.Rank("holy") + 4 * r.Rank("dawnsheath"));
                    if (s.grade >= 4 && r.Rank("tooth") > 0) r.inheritSuccess = 4;
                }
                // Ossuary stores the outcome before the break as a run ticket, recreating the
                // array if it is missing or misshaped.
                if (s.grade >= 7 && r.Rank("ossuary") > 0
                    && hadPrevious && previous >= 0 && (int)previous < 5)
                {
                    if (r.ossuaryTickets == null || r.ossuaryTickets.Length != 5)
                        r.ossuaryTickets = new int[5];
                    int index = (int)previous;
                    r.ossuaryTickets[index] = Increment(r.ossuaryTickets[index]);
                    e.procs.Add(new ForgeProc("ossuary", ForgeLocalization.F("rework.run_ticket", ForgeEnhancementBalance.Label(previous)), before, before));
                }
                if (r.Rank("sieve") > 0)
                {
                    const double reward = 500;
                    r.wallet += reward; r.Record.goldEarned += reward; r.breakGoldEarned += reward;
                    e.procs.Add(new ForgeProc("sieve", "+500 G", before, before));
                }
                e.charge = 0; e.feverUntil = 0; e.bronzeTickets = e.kingTickets = e.chimeLevels =
                    e.royalLevels = e.damageGreatTickets = e.heldGreatLevels = e.retaliation = e.rageHolds = 0;
                s.broken = true; s.lastOutcome = raw; s.resultStreak = 0;
                // A broken sword keeps 30% of its peak per shard rank, so peak 10000 with shard
                // rank 1 leaves 3000, and 0 without shard.
                s.value = Round(e.peak * .30 * r.Rank("shard"));
                if (r.Rank("grudge") > 0 && s.grade > 0)
                    e.procs.Add(new ForgeProc("grudge", "+" + s.grade, before, before));
                if (s.value > 0) e.procs.Add(new ForgeProc("shard", "+" + ForgeEnhancementBalance.Money(s.value) + " G", 0, s.value));
                return "";
            }
        }
        // The streak follows the converted outcome, so a break turned into Damage extends a Damage
        // streak.
        s.resultStreak = hadPrevious && previous == outcome ? s.resultStreak + 1 : 1;
        s.lastOutcome = outcome;
        e.hasPreviousOutcome = true;
        e.previousOutcome = outcome;
        bool success = outcome is ForgeOutcome.Success or ForgeOutcome.GreatSuccess;
        e.successStreak = success ? e.successStreak + 1 : 0;
        e.holdStreak = outcome == ForgeOutcome.Hold ? e.holdStreak + 1 : 0;
        if (success) { e.successes++; if (!inFever) e.normalSuccesses++; }
        int delta = outcome == ForgeOutcome.GreatSuccess ? 2
            : outcome == ForgeOutcome.Success ? 1
            : outcome == ForgeOutcome.Damage ? -1 : 0;
        // Deeppearl absorbs at most two grade losses per sword.
        bool prevented = outcome == ForgeOutcome.Damage && r.Rank("deeppearl") > 0 && e.pearlUses < 2;
        if (prevented)
        {
            e.pearlUses++; delta = 0; Proc(s, "deeppearl", ForgeLocalization.T("ui.damage_guarded", "손상 방어"), before, b);
        }
        // Taken before the grade moves so a great success can be normalised against it.
        double baseBefore = Basis(s, b, s.grade) + e.flat;
        s.grade = Math.Clamp(s.grade + delta, 0, GradeCap(b));
        if (outcome == ForgeOutcome.GreatSuccess)
        {
            // Rescales so that after +2 grades, basis plus flat equals the config multiplier times
            // its old value. Old 1000 and new 2250 with config 3 give a factor of 3 × 1000 / 2250
            // ≈ 1.333, which yields 3000.
            e.greatMultiplier *= Data.config.greatMultiplier * baseBefore / (Basis(s, b, s.grade) + e.flat);
            r.greatEvents++; r.grudgeTickets = 0; e.damageGreatTickets = 0;
        }
        // The outcome proc uses the raw label, so a converted break still shows as a break.
        e.procs.Add(new ForgeProc("", ForgeEnhancementBalance.Label(raw), before, Value(s, b)));

        if (outcome == ForgeOutcome.Damage)
        {
            // grade is the value from after priming. stored is 1 when pearl blocked the loss (0 at
            // grade 0), otherwise the levels actually lost.
            int lost = grade - s.grade, stored = prevented ? Math.Min(1, grade) : lost;
            e.lostLevels += lost; e.damageCount++; r.damageEvents++;
            if (r.Rank("repair") > 0 && e.temperScars < 4)
            {
                // Each scar, up to four, later cuts break risk by 15% through SwordRisk.
                e.temperScars++;
                e.procs.Add(new ForgeProc("repair", "−" + 15 * e.temperScars + "%", before, before));
            }
            if (r.Rank("crown") > 0)
            {
                double p = Value(s, b);
                // Adds half the basis spread of the lost levels as flat; a loss from 5 to 4 adds
                // half of Basis(5) minus Basis(4).
                e.flat += (Basis(s, b, grade) - Basis(s, b, grade - stored)) * .5;
                Proc(s, "crown", ForgeLocalization.T("ui.scar", null), p, b);
            }
            if (r.Rank("ironcomb") > 0)
            {
                double p = Value(s, b);
                e.flat += Basis(s, b, grade) * .05;
                Proc(s, "ironcomb", ForgeLocalization.T("ui.scar", null), p, b);
            }
            if (r.Rank("spine") > 0 && !spineConverted)
            { e.spineLosses++; if (e.spineLosses >= 2) { e.spineLosses %= 2; e.spineShield = true; } }
            if (r.Rank("royalseal") > 0)
            { e.royalLevels = Increment(e.royalLevels); e.procs.Add(new ForgeProc("royalseal", ForgeLocalization.F("foundation.stored_levels", e.royalLevels), before, before)); }
            if (r.Rank("apron") > 0) Flat(s, b, "apron", 140);
            if (r.Rank("oath") > 0 && random() < .70) AddGrade(s, b, "oath", 1);
            if (!inFever) { e.normalDamageCount++; if (r.Rank("watch") > 0) e.charge = Math.Min(10, e.charge + 1); }
        }
        if (outcome == ForgeOutcome.Hold)
        {
            if (r.Rank("eternalseed") > 0) { double p = Value(s, b); e.seedBase += 40; Proc(s, "eternalseed", "+40 G", p, b); }
            e.holdsTotal++; r.holdEvents++;
            if (r.Rank("rage") > 0 && e.heldGreatLevels < 4)
            { e.heldGreatLevels++; e.procs.Add(new ForgeProc("rage", ForgeLocalization.F("foundation.stored_levels", e.heldGreatLevels), before, before)); }
            // Fires on every second consecutive Hold.
            if (r.Rank("hold") > 0 && e.holdStreak % 2 == 0) AddGrade(s, b, "hold", 1);
            if (r.Rank("still") > 0 && random() < .70) AddGrade(s, b, "still", 1);
            if (r.Rank("mold") > 0) Flat(s, b, "mold", 180);
            if (r.Rank("cup") > 0) Multiply(s, b, "cup", 1.06);
            if (r.Rank("kingcup") > 0)
            {
                int old = e.kingTickets; e.kingTickets = Increment(e.kingTickets);
                if (e.kingTickets > old) StateProc(s, "kingcup", ForgeLocalization.F("proc.kingcup", e.kingTickets), b);
            }
            if (r.Rank("chime") > 0 && e.chimeLevels < 2)
            { e.chimeLevels++; e.procs.Add(new ForgeProc("chime", ForgeLocalization.F("foundation.stored_levels", e.chimeLevels), before, before)); }
            // Thread readiness comes only from Hold and is disarmed again at the start of the next
            // Apply.
            e.threadReady = r.Rank("thread") > 0;
            if (!inFever && r.Rank("hourglass") > 0 && random() < .5) e.charge = Math.Min(10, e.charge + 1);
        }
        if (success)
        {
            // Only plain Success counts, and every second one adds a grade.
            if (outcome == ForgeOutcome.Success && r.Rank("endlessaxle") > 0 && ++e.axleSuccesses % 2 == 0)
                AddGrade(s, b, "endlessaxle", 1);
            if (grade >= 7 && r.Rank("dragonheart") > 0) Multiply(s, b, "dragonheart", 1.15);
            // Converts stored holds in pairs and keeps an odd one over.
            if (r.Rank("rage") > 0 && e.rageHolds >= 2) { AddGrade(s, b, "rage", e.rageHolds / 2); e.rageHolds %= 2; }
            if (r.Rank("repair") > 0 && e.repairBank > 0)
            { AddGrade(s, b, "repair", e.repairBank); e.lostLevels = Math.Max(0, e.lostLevels - e.repairBank); e.repairBank = 0; }
            if (r.Rank("royalseal") > 0 && e.retaliation > 0) { AddGrade(s, b, "royalseal", e.retaliation); e.retaliation = 0; }
            if (r.Rank("glove") > 0 && e.successStreak % 2 == 0) AddGrade(s, b, "glove", 1);
            if (r.Rank("echo") > 0 && random() < .25) AddGrade(s, b, "echo", 1);
            if (r.Rank("coin") > 0) Flat(s, b, "coin", 100);
            // strikes was already incremented, so 1 means this is the sword's first strike.
            if (r.Rank("firstseal") > 0 && s.strikes == 1) AddGrade(s, b, "firstseal", 2);
            if (outcome == ForgeOutcome.Success)
            {
                if (r.Rank("gear") > 0) { e.bronzeTickets = Increment(e.bronzeTickets); e.procs.Add(new ForgeProc("gear", ForgeLocalization.F("rework.sword_success", 1), before, before)); }
                if (r.Rank("goldgear") > 0) BaseGrowth(s, b, "goldgear", 30);
                if (r.Rank("chime") > 0 && e.chimeLevels > 0) { AddGrade(s, b, "chime", e.chimeLevels); e.chimeLevels = 0; }
            }
            // Needs a Damage immediately before this success.
            if (hadPrevious && previous == ForgeOutcome.Damage && r.Rank("scales") > 0) AddGrade(s, b, "scales", 2);
            if (r.Rank("knot") > 0 && e.successStreak % 2 == 0) Multiply(s, b, "knot", 1.1);
            // Brace grows only outside fever, to at most 6.
            if (!inFever && r.Rank("brace") > 0 && e.brace < 6)
            { e.brace++; StateProc(s, "brace", ForgeLocalization.F("proc.brace", e.brace), b); }
        }
        if (outcome == ForgeOutcome.GreatSuccess)
        {
            if (r.Rank("rage") > 0 && e.heldGreatLevels > 0) { AddGrade(s, b, "rage", e.heldGreatLevels); e.heldGreatLevels = 0; }
            if (r.Rank("royalseal") > 0 && e.royalLevels > 0) { AddGrade(s, b, "royalseal", e.royalLevels); e.royalLevels = 0; }
            if (inFever && r.Rank("glass") > 0) AddGrade(s, b, "glass", 1);
            if (r.Rank("bell") > 0) Multiply(s, b, "bell", 1.2);
            if (!inFever && r.Rank("fork") > 0) AddGrade(s, b, "fork", 1);
            e.starReady = !inFever && r.Rank("star") > 0;
        }
        // Dice readiness follows Damage or Hold and is consumed by the next deck build.
        e.diceReady = (outcome == ForgeOutcome.Damage || outcome == ForgeOutcome.Hold) && r.Rank("dice") > 0;
        if (e.diceReady) StateProc(s, "dice", ForgeLocalization.T("proc.dice_ready", null), b);
        if (hadPrevious && previous != outcome && r.Rank("incense") > 0) BaseGrowth(s, b, "incense", 20);
        // An even result streak (2, 4, …) triggers wax.
        if (s.resultStreak % 2 == 0 && r.Rank("wax") > 0) Flat(s, b, "wax", 150);
        if (inFever && r.Rank("collar") > 0) Multiply(s, b, "collar", 1.05);
        // Bit i marks reaching grade 4(i+1), and idol multiplies once per newly set bit. With cap
        // 20 there are five bits; a jump from grade 3 to 8 sets two bits and gives two idol procs.
        for (int i = 0; i < GradeCap(b) / 4; i++) if (s.grade >= 4 * (i + 1) && (e.milestones & (1 << i)) == 0)
        { e.milestones |= 1 << i; if (r.Rank("idol") > 0) Multiply(s, b, "idol", 1.15); }
        // The list is snapshotted before echodust and mirror run, so neither copies the other's
        // gain.
        var valueProcs = e.procs.FindAll(IsValueProc);
        if (dust && valueProcs.Count > 0)
            Flat(s, b, "echodust", valueProcs[0].after - valueProcs[0].before);
        if (s.resultStreak % 2 == 0 && r.Rank("mirror") > 0 && valueProcs.Count > 0)
        { var p = valueProcs[valueProcs.Count - 1]; Flat(s, b, "mirror", p.after - p.before); }
        // Runs last so bonuses reflect current ranks and peak includes this strike's gains.
        RefreshValue(s, r, b);
        RollDuplicate(s, r, b, random);
        return "";
    }

    /// <summary>
    /// Replaceable predicate; the default answers false for every id.
    /// </summary>
    public static Func<string, bool> PermanentUnlock = _ => false;
}
