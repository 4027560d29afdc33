/*
 * Checks that an integer entry and its float slider value hold the same number once params1 is
 * converted to float.
 */
using System;

namespace GameRules.Core;

public static class IntEntry
{
    /// <summary>
    /// Whether a value entered into a numeric field still agrees with the numeric slider
    /// beside it.
    ///
    /// Comparison is as singles to match the slider's own value.
    /// </summary>
    public static bool KeepsParams2InStep(int params1, float params2) =>
        params2 == (float)params1;
}
