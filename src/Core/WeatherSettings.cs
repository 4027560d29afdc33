/*
 * Holds the weather shuffle settings and the game's default weighted mix of weather ids, which
 * WeatherShuffle rolls from when the shuffle is active.
 */
using System.Collections.Generic;
using System.Linq;

namespace GameRules.Core;

/// <summary>One weighted weather option for the random picker.</summary>
public readonly record struct WeatherChance(int Weather, float Chance);

/// <summary>
/// Weather settings: whether the plan is a shuffle or the game's hand-tuned
/// table, the shuffle's seed, and the option mix the picker rolls from -
/// the game's by default.
/// </summary>
public sealed record WeatherSettings(
    bool RandomWeather, int Seed, IReadOnlyList<WeatherChance> Chances)
{
    /// <summary>
    /// These are weather ids as the table stores them. The values skip 4 to 9, so they can't serve
    /// as indexes into a list.
    /// </summary>
    public const int Clear = 1;
    public const int Cloudy = 2;
    public const int Rain = 3;
    public const int HeavyRain = 10;
    public const int ContinuousRain = 11;
    public const int Smog = 12;

    /// <summary>The game's hand-tuned mix.</summary>
    public static IReadOnlyList<WeatherChance> GameMix { get; } = new WeatherChance[]
    {
        new(Clear, 34f), new(Cloudy, 28f), new(Rain, 20f),
        new(HeavyRain, 4f), new(ContinuousRain, 9f), new(Smog, 5f)
    };

    /// <summary>The game's weather system, untouched.</summary>
    public static WeatherSettings Game { get; } = new(false, 1, GameMix);

    /// <summary>
    /// There is a shuffle to look at: random weather is on and at least one
    /// option has a chance.
    /// </summary>
    public bool IsActive =>
        RandomWeather && Chances.Any(chance => chance.Chance > 0f);
}
