/*
 * Maps the zone numbers used in candidate sets to display names.
 */
namespace GameRules.Core;

/// <summary>The Tower's playable zones, by the value the candidate sets hold.</summary>
public static class Zones
{
    public const int Indoor = 1;
    public const int Sunroom = 2;
    public const int Terrace = 3;
    public const int ColdStorage = 4;
    public const int Basement = 5;

    /// <summary>
    /// Unknown numbers fall back to a label with the raw value, such as "zone 7", instead of
    /// throwing.
    /// </summary>
    public static string Name(int zone) => zone switch
    {
        Indoor => "Indoor",
        Sunroom => "Sunroom",
        Terrace => "Terrace",
        ColdStorage => "Cold storage",
        Basement => "Basement",
        _ => $"zone {zone}"
    };
}
