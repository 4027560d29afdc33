/*
 * Rewrites a base weather table by rolling each same-weather run within a day against the weighted
 * mix. Plan splits the sorted table into runs and skips kept weathers and anchor days. For each
 * remaining run it draws one deterministic number from the seed, day and first hour. Pick turns
 * that number into a weather id, and only runs whose weather changes are returned, so the same
 * seed and table always give the same plan.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameRules.Core;

/// <summary>
/// One weather entry: day since start plus hour.
/// </summary>
public readonly record struct WeatherHour(int Day, int Hour, int Weather);

/// <summary>
/// Re-rolls the base weather table with a seeded random, per day and
/// hour.
///
/// Every consecutive same-weather hour within a day re-rolls together,
/// or a roll could split the run in two.
/// </summary>
public static class WeatherShuffle
{
    /// <summary>
    /// The hours to rewrite, in table order.
    /// Runs on anchor days and runs of kept weather are left out.
    /// </summary>
    public static IReadOnlyList<WeatherHour> Plan(
        IEnumerable<WeatherHour> table, WeatherSettings settings,
        Func<int, bool> isKeptWeather, Func<int, bool> isAnchorDay)
    {
        // An inactive setting returns an empty plan. This also guarantees that Pick below always
        // has at least one positive-chance option.
        if (!settings.IsActive)
        {
            return Array.Empty<WeatherHour>();
        }

        var plan = new List<WeatherHour>();
        foreach (var run in Runs(table))
        {
            var first = run[0];
            // Checking only the first hour is enough, because every hour in a run shares its day
            // and weather.
            if (isKeptWeather(first.Weather) || isAnchorDay(first.Day))
            {
                continue;
            }

            // Keying the roll on the run's first hour keeps the result the same however long the
            // run is.
            var rolled = Pick(settings, Roll(settings.Seed, first.Day, first.Hour));
            if (rolled != first.Weather)
            {
                plan.AddRange(run.Select(hour => hour with { Weather = rolled }));
            }
        }

        return plan;
    }

    /// <summary>
    /// Hours by day, in table order, grouped into runs of one weather.
    /// A run never spans a day boundary, so a weather hand-given two
    /// days in a row is two runs.
    /// </summary>
    private static IEnumerable<List<WeatherHour>> Runs(
        IEnumerable<WeatherHour> table)
    {
        var run = new List<WeatherHour>();
        foreach (var hour in table.OrderBy(hour => hour.Day).ThenBy(hour => hour.Hour))
        {
            // A run closes when the day or the weather changes. Because the table is sorted first,
            // unsorted input still groups correctly.
            if (run.Count > 0 && (run[^1].Day != hour.Day || run[^1].Weather != hour.Weather))
            {
                yield return run;
                run = new List<WeatherHour>();
            }

            run.Add(hour);
        }

        if (run.Count > 0)
        {
            yield return run;
        }
    }

    /// <summary>Picks by cumulative weight; zero-chance options never win.</summary>
    private static int Pick(WeatherSettings settings, double roll)
    {
        var options = settings.Chances.Where(chance => chance.Chance > 0f).ToList();
        // The roll is scaled by the weight total. With the game mix (total 100), a roll of 0.5
        // gives 50, which passes Clear (34), leaves 16, and lands in Cloudy (28).
        double pick = roll * options.Sum(chance => (double)chance.Chance);
        foreach (var option in options)
        {
            if (pick < option.Chance)
            {
                return option.Weather;
            }

            pick -= option.Chance;
        }

        // This is reached only if floating-point rounding leaves pick at or past the last weight;
        // the last option then wins.
        return options[^1].Weather;
    }

    /// <summary>
    /// A splitmix64-style mix of the inputs into [0, 1) - free of any
    /// System.Random state, stable across versions.
    /// </summary>
    private static double Roll(int seed, int day, int hour)
    {
        // Casting to uint first makes negative seeds, days and hours map to large distinct values
        // instead of sign-extending.
        ulong mix = ((uint)seed * 0x9E3779B97F4A7C15UL) ^
                    ((uint)day * 0xC2B2AE3D27D4EB4FUL) ^
                    ((uint)hour * 0x1656_67B1_9E37_79F9UL);
        mix = (mix ^ (mix >> 30)) * 0xBF58476D1CE4E5B9UL;
        mix = (mix ^ (mix >> 27)) * 0x94D049BB133111EBUL;
        mix ^= mix >> 31;
        // Keeps the top 53 bits and scales them by 2^-53, giving an evenly spaced value from 0 up
        // to but not including 1.
        return (mix >> 11) * (1.0 / (1UL << 53));
    }
}
