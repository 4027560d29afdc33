/*
 * Polls the game's daily weather config and rewrites weather ids in the game's own row objects, at
 * most once per loaded table. Tick throttles itself with _nextCheckAt and remembers the native
 * address of the day-1 hour-0 row in _rewrittenFirstRow. Rewrite keys rows by day and hour, gets
 * changed hours from WeatherShuffle.Plan using a cached cold test and the anchor days, writes them
 * back and logs a summary.
 */
using System.Collections.Generic;
using System.Linq;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using GameRules.Core;

namespace GameRules.Adapters;

// Re-rolls the weather table whenever the first row of day 1 is a new one. Fixed-weather days
// and cold waves keep the game's own rows; every other hour is planned again by the shuffle rule.
internal sealed class WeatherTable
{
    private const float CheckSeconds = 2f;

    private readonly WeatherSettings _settings;
    private readonly Action<string> _log;

    /// <summary>
    /// Zero at start, so the first Tick checks at once; a check at now=3 sets it to 5.
    /// </summary>
    private float _nextCheckAt;
    private nint _rewrittenFirstRow;

    public WeatherTable(WeatherSettings settings, Action<string> log)
    {
        _settings = settings;
        _log = log;
    }

    /// Checks every CheckSeconds, not every frame.
    public void Tick(float now)
    {
        if (now < _nextCheckAt)
        {
            return;
        }

        _nextCheckAt = now + CheckSeconds;

        var config = GameSingleton.Existing<ConfigManager>();
        var rows = config?._Config_DailyWeather_Dict;
        // Nothing is recorded for a missing or empty table, so it is retried at the next check.
        if (config is null || rows is null || rows.Count == 0)
        {
            return;
        }

        // The first hour of day 1; a new row there means the table was loaded again.
        var firstRow = config.Get_Config_DailyWeather_ByDayHour(1, 0);
        if (firstRow is null)
        {
            return;
        }

        // Compares native addresses, so a fresh wrapper around the same row still counts as
        // already rewritten.
        if (firstRow.Pointer == _rewrittenFirstRow)
        {
            return;
        }

        // Stored before Rewrite runs, so a table whose anchor days cannot be read is logged once,
        // not every two seconds.
        _rewrittenFirstRow = firstRow.Pointer;

        Rewrite(config, rows);
    }

    private void Rewrite(ConfigManager config, Il2CppSystem.Collections.Generic.Dictionary<int, Config_DailyWeather> rows)
    {
        var anchorDays = DifficultyTools.WeatherAnchorDays;
        if (anchorDays is null)
        {
            _log("could not read the game's fixed-weather days, so the weather stays as in the game");
            return;
        }

        var schedule = new Dictionary<(int Day, int Hour), Config_DailyWeather>();
        foreach (var row in rows.Values)
        {
            if (row is not null)
            {
                // A repeated day and hour keeps only the last row, so earlier duplicates are never
                // rewritten.
                schedule[(row._Day_k__BackingField, row._Hour_k__BackingField)] = row;
            }
        }

        // Whether a weather is cold is read once per weather id.
        var coldWaves = new Dictionary<int, bool>();
        var rewritten = WeatherShuffle.Plan(
            schedule.Select(pair => new WeatherHour(pair.Key.Day, pair.Key.Hour, pair.Value._WeatherID_k__BackingField)),
            _settings,
            weather =>
            {
                if (!coldWaves.TryGetValue(weather, out var cold))
                {
                    coldWaves[weather] = cold = IsColdWave(config, weather);
                }

                return cold;
            },
            anchorDays.Contains);

        // Assigned back into the listed row.
        foreach (var hour in rewritten)
        {
            // Plan must return only hours that were passed in; any other key throws here.
            schedule[(hour.Day, hour.Hour)]._WeatherID_k__BackingField = hour.Weather;
        }

        var byWeather = string.Join(", ", schedule.Values
            .GroupBy(row => row._WeatherID_k__BackingField)
            .OrderBy(group => group.Key)
            .Select(group => $"{group.Key}: {group.Count()}h"));
        _log($"weather rolled with seed {_settings.Seed}: {rewritten.Count} of {schedule.Count} hours changed; cold waves and fixed-weather days kept. Hours per weather id now {byWeather}");
    }

    private static bool IsColdWave(ConfigManager config, int weatherId)
    {
        var weather = config.Get_Config_Weather(weatherId);
        // An unknown weather id counts as not cold.
        return weather is not null && weather._ColdValue_k__BackingField > 0;
    }
}
