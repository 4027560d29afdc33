/*
 * Scales the stray zombie leader chance curve and turns the loot setting into a number of drops.
 */
using System.Globalization;
using System.Linq;

namespace GameRules.Core;

public static class StrayZombieOdds
{
    /// <summary>
    /// The curve of "day:chance" points joined by commas, each chance times the factor and held
    /// between 0 and 1: "1:0,15:0.3" by 2 gives "1:0,15:0.6". A factor of exactly 1 gives the curve
    /// unchanged; a point that is not two numbers throws FormatException.
    /// </summary>
    public static string LeaderCurve(string curve, float factor) =>
        factor == 1f ? curve : string.Join(",", curve.Split(',').Select(point => ScalePoint(point, factor)));

    /// <summary>
    /// The drops of one kill: the whole part of loot, and one more when roll (0 to 1) falls below
    /// its fraction, so 1.5 drops one or two.
    /// </summary>
    public static int LootRolls(float loot, double roll)
    {
        int whole = (int)MathF.Floor(loot);
        return roll < loot - whole ? whole + 1 : whole;
    }

    private static string ScalePoint(string point, float factor)
    {
        string[] parts = point.Split(':');
        if (parts.Length != 2)
        {
            throw new FormatException($"'{point}' is not a day:chance point");
        }

        _ = float.Parse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture);
        float chance = float.Parse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture);
        return parts[0].Trim() + ":" + Math.Clamp(chance * factor, 0f, 1f).ToString(CultureInfo.InvariantCulture);
    }
}
