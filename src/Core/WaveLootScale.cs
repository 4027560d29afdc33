/*
 * Turns a loot multiplier into four table changes that raise the wave loot caps and lower the
 * per-kill values by the same factor.
 */
using System.Collections.Generic;

namespace GameRules.Core;

public static class WaveLootScale
{
    /// <summary>
    /// Wave loot scaled by the multiplier: the reciprocals go on the
    /// per-kill values, and the maxima carry the multiplier.
    /// </summary>
    public static IEnumerable<TableChange> Changes(float multiplier)
    {
        // A multiplier of 1, or one at or below zero, yields no changes, so the reciprocal below
        // never divides by zero.
        if (multiplier == 1f || multiplier <= 0f)
        {
            yield break;
        }

        // With multiplier 2, the per-kill values scale by 0.5 and the maxima by 2, each rounded by
        // WholeScaleBy.
        yield return new WholeScaleBy("TowerWaveLootCatPerKill", 1f / multiplier);
        yield return new WholeScaleBy("TowerWaveLootQtyPerKill", 1f / multiplier);
        yield return new WholeScaleBy("TowerWaveLootCatMax", multiplier);
        yield return new WholeScaleBy("TowerWaveLootQtyMax", multiplier);
    }
}
