/*
 * Scales a table value by a factor into a whole number no lower than 1.
 */
using System;

namespace GameRules.Core;

/// <summary>
/// Factor applied to the game value, rounded to a whole number and floored at 1.
/// </summary>
public sealed record WholeScaleBy(string Key, float Factor) : TableChange(Key)
{
    /// <summary>
    /// Halves round away from zero: 5 × 0.5 = 2.5 gives 3, and 1 × 0.25 rounds to 0 but returns 1.
    /// </summary>
    public override float Apply(float gameValue) =>
        MathF.Max(1f, (float)Math.Round((double)gameValue * Factor, MidpointRounding.AwayFromZero));
}
