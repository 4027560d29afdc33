namespace GameRules.Core;

using System;

/// <summary>
/// Scaling for the cold waves: makes the cold a wave brings weaker or stronger, and raises how much of it
/// a mantle resists.
/// </summary>
/// <example>
/// <code>
/// ColdWaveScale.Cold(40, 0.5f);              // 20: a half-strength wave
/// ColdWaveScale.ResistTiers(15f, 0);         // 15: unchanged
/// ColdWaveScale.ResistTiers(15f, 3);         // 18: three more tiers
/// </code>
/// </example>
public static class ColdWaveScale
{
    /// <summary>What a wave brings, to the nearest whole cold, never below 0.</summary>
    public static int Cold(int gameCold, float strength) =>
        strength == 1f ? gameCold : Math.Max(0, (int)Math.Round(gameCold * strength, MidpointRounding.AwayFromZero));

    /// <summary>The most cold a mantle can resist, with the bonus tiers added.</summary>
    public static float ResistTiers(float gameTiers, int bonusTiers) =>
        bonusTiers <= 0 ? gameTiers : gameTiers + bonusTiers;
}
