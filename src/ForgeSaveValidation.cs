/*
 * Checks deserialized save data before it is used. ValidRun accepts any in-range schema for an
 * inactive run; for an active run it checks campaign counters and ranges, the opening checkpoint
 * and the starter relic offers. It then walks the whole object graph by reflection (Bounded),
 * capping depth and node count and rejecting non-finite numbers. Last come per-sword checks for
 * distinct rack and tribute slots and at most one held and one anvil sword. The private helpers
 * only test values and change nothing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class ForgeSaveValidation
{
    public static bool ValidDocumentName(string name)
    {
        if (string.IsNullOrEmpty(name) || name.Length > 64) return false;
        foreach (char c in name)
            if ((c < 'a' || c > 'z') && (c < 'A' || c > 'Z') && (c < '0' || c > '9') && c != '_' && c != '-') return false;
        return true;
    }

    public static bool ValidRun(ForgeSavedRun d)
    {
        if (d == null || d.schema < 1 || d.schema > ForgeSavedRun.CurrentSchema) return false;
        // An inactive run passes after only the schema check; nothing else in it is inspected.
        if (!d.active) return true;
        ForgeCampaign c = d.campaign;
        if (c == null || c.round < 1 || c.round > 10000 || d.swords == null || d.swords.Count > 4096
            || c.relics == null || ForgeSlotsMod.ValidLength(c.relics.Length) != true || c.offers == null || c.offers.Length != 3) return false;
        if (d.openingCheckpoint < 0 || d.openingCheckpoint > 2 || c.starterRelicState < 0 || c.starterRelicState > 2) return false;
        // A nonzero checkpoint is valid only at the very start of a run: round 1, no swords,
        // neither settled nor finished, and a starter relic state equal to the checkpoint.
        if (d.openingCheckpoint > 0 && (c.round != 1 || d.swords.Count != 0 || c.settled || c.finished || c.starterRelicState != d.openingCheckpoint)) return false;
        if (c.StarterRelicPending)
        {
            // While a starter relic is pending, every one of the three offers must be unsold,
            // priced exactly 0, drawn from StarterRelicPool and distinct from the others.
            if (d.openingCheckpoint != 1 || !c.shopping) return false;
            HashSet<string> starterIds = new HashSet<string>();
            foreach (ForgeOffer offer in c.offers)
                if (offer == null || offer.sold || offer.price != 0.0 || Array.Exists(ForgeCampaign.StarterRelicPool,
                    id => id == offer.id) == false || !starterIds.Add(offer.id)) return false;
        }
        if (c.inheritCharge < 0 || c.inheritCharge > 10 || c.inheritanceChargeGrant < 0 || c.inheritanceChargeGrant > 10 ||
            c.paidRerolls < 0 || c.freeRerollUsedRound < 0 || c.breakGoldEarned < 0.0 || !Tickets(c.ossuaryTickets)) return false;
        int nodes = 0;
        // The node budget grows with the sword count; for example, 10 swords allow 100000 + 10 *
        // 128 = 101280 nodes across the whole save.
        if (!Bounded(d, 0, ref nodes, 100000 + d.swords.Count * 128)) return false;
        if (d.fov <= 0f || d.fov >= 180f || d.cooldown < 0f || !Pose(d.playerEye, d.playerRotation)) return false;
        HashSet<ForgeSavedSword> unique = new HashSet<ForgeSavedSword>();
        HashSet<int> racks = new HashSet<int>(), tributes = new HashSet<int>();
        int held = 0, anvil = 0;
        foreach (ForgeSavedSword s in d.swords)
        {
            // A rack or tribute of -1 means none. Such swords skip the uniqueness sets on the next
            // line, so any number of them may share -1.
            if (!Sword(s) || !unique.Add(s) || s.rack < -1 || s.rack > 1024 || s.tribute < -1 || s.tribute >= 4096) return false;
            if ((s.rack >= 0 && !racks.Add(s.rack)) || (s.tribute >= 0 && !tributes.Add(s.tribute))) return false;
            // Because of short-circuiting, the counter only advances for swords in that place.
            if (s.place == ForgeSword.Place.Held && ++held > 1) return false;
            if (s.place == ForgeSword.Place.Anvil && ++anvil > 1) return false;
        }
        // A null or all-default memory skips the index and snapshot checks. An empty snapshot has
        // a zero rotation, which would fail Pose.
        if (d.memory != null && !EmptyMemory(d.memory) && (d.memory.swordIndex < 0 || d.memory.swordIndex >= d.swords.Count || !Sword(d.memory.before))) return false;
        return true;
    }

    public static bool EmptyMemory(ForgeSavedMemory m)
    {
        // Returns false for a null memory or snapshot, so only a present memory whose fields are
        // all default counts as empty.
        return m != null && m.before != null && m.swordIndex == 0 && m.before.serial == 0 && m.before.strikes == 0
            && !m.before.active && m.before.value == 0.0 && m.before.rotation.Equals(default(Quaternion));
    }

    private static bool Tickets(int[] tickets)
    {
        // A null array is accepted; otherwise it must hold exactly five non-negative counts.
        return tickets == null || (tickets.Length == 5 && Array.TrueForAll(tickets, n => n >= 0));
    }

    private static bool Sword(ForgeSavedSword s)
    {
        return s != null && s.effects != null && s.serial >= 0 && s.grade >= 0 && s.grade <= 1000
            && s.strikes >= 0 && s.value >= 0.0 && s.feverRemaining >= 0f && Enum.IsDefined(typeof(ForgeSword.Place), s.place)
            && Enum.IsDefined(typeof(ForgeOutcome), s.lastOutcome) && Enum.IsDefined(typeof(ForgeElement), s.element) && Pose(s.position, s.rotation) && Effects(s.effects);
    }

    private static bool Effects(ForgeSwordEffects e)
    {
        return e.royalLevels >= 0 && e.chimeLevels >= 0 && e.bronzeTickets >= 0 && e.growthBase >= 0.0
            && (!e.hasPreviousOutcome || Enum.IsDefined(typeof(ForgeOutcome), e.previousOutcome));
    }

    private static bool Pose(Vector3 p, Quaternion q)
    {
        // The position must lie within 1e6 units of the origin, and NaN fails the comparison. The
        // quaternion must not be near zero length, so default(Quaternion) is rejected.
        return p.sqrMagnitude < 1e12f && q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w > .00000001f;
    }

    // Bound total nodes as well as depth.
    private static bool Bounded(object value, int depth, ref int nodes, int maxNodes)
    {
        // Null fields are valid and use none of the node budget.
        if (value == null) return true;
        if (depth > 16 || ++nodes > maxNodes) return false;
        // Boxed floats and doubles must be finite; other primitives and enums pass below.
        if (value is float) { float f = (float)value; return !float.IsNaN(f) && !float.IsInfinity(f); }
        if (value is double) { double f = (double)value; return !double.IsNaN(f) && !double.IsInfinity(f); }
        if (value is string) return ((string)value).Length <= 4096;
        Type type = value.GetType();
        if (type.IsPrimitive || type.IsEnum) return true;
        // Arrays and List<T> both implement IList; more than 4096 entries is a failure, and each
        // entry counts as one level deeper.
        if (value is System.Collections.IList list)
        {
            if (list.Count > 4096) return false;
            foreach (object entry in list) if (!Bounded(entry, depth + 1, ref nodes, maxNodes)) return false;
            return true;
        }
        // Any other object is checked through its public instance fields only, skipping
        // [NonSerialized] ones. Properties and private fields are not visited.
        foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            if (!f.IsNotSerialized && !Bounded(f.GetValue(value), depth + 1, ref nodes, maxNodes)) return false;
        return true;
    }
}
