/*
 * Tracing hooks whose calls compile away unless UNITY_EDITOR is defined.
 */
using System.Diagnostics;

public static class ForgeBreakTrace   // Editor-only break tracing hooks.
{
    [Conditional("UNITY_EDITOR")] public static void Begin() {}
    [Conditional("UNITY_EDITOR")] public static void Mark(string stage) {}
}
