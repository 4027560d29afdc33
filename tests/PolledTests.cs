// Jobs 2, 6, 7 and 8: the polled checks and the climate pool, and the rules they rest on.
using BepInEx;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using GameRules.Core;
using GameRules.Example;

namespace GameRules.Tests;

/// <summary>
/// The class shares the one game load with the other "game" collection classes, which run one at a
/// time.
/// </summary>
[Collection("game")]
public sealed class PolledTests(GameFixture game)
{
    [Fact]
    public void Restarts_never_run_out_and_the_cap_is_put_back_once_reported()
    {
        // The fixture's config turns NoRestartLimit on, so at load the cap in GameKey and the
        // table row both became 5. The log's "3 stay available" means 2 restarts were used (5 −
        // 3).
        Assert.Equal(5, GameKey._GlobalSetting_RebirthMaxChances);
        Assert.Equal(5, ConfigManager.Instance._Config_GlobalSetting_Dict["RebirthMaxChances"]._Params1_k__BackingField);
        Assert.Contains("restart cap is now 5, so 3 restarts stay available", game.BepInExLog);

        GameSaveManager.Instance.gameSave.RebirthChancesUsed = 3;
        // The check is polled, so frames run for 1.2 seconds to give it a turn. With 3 used, the
        // cap becomes 3 + 3 = 6.
        GameFixture.Frames(1.2);
        Assert.Equal(6, GameKey._GlobalSetting_RebirthMaxChances);

        // Two outside changes in a row, to 3 and then to 2, are each put back to 6. The report is
        // logged once, not per change.
        GameKey._GlobalSetting_RebirthMaxChances = 3;
        GameFixture.Frames(1.2);
        GameKey._GlobalSetting_RebirthMaxChances = 2;
        GameFixture.Frames(1.2);
        Assert.Equal(6, GameKey._GlobalSetting_RebirthMaxChances);
        Assert.Equal(1, GameFixture.Count(game.BepInExLog, "the restart cap was changed by something else; put back to 6 (reported once)"));
    }

    [Fact]
    public void The_restart_keeper_waits_for_a_loaded_save()
    {
        var keeper = new RestartKeeper();
        // Without a loaded save (null) there is no write. A cap of 0 gives none either. Cap 3 with
        // 2 used writes cap 5, leaving 3. Cap 5 with 2 used is already right, so nothing is
        // written.
        Assert.Null(keeper.Next(3, null));
        Assert.Null(keeper.Next(0, 2));
        Assert.Equal(new RestartWrite(5, 3, false), keeper.Next(3, 2));
        Assert.Null(keeper.Next(5, 2));
    }

    [Fact]
    public void The_Terrace_shares_the_heat_and_the_old_mod_wins_while_present()
    {
        // FileLogWith waits for the background log writer. The copy from the old mod's config is
        // logged once and lands in the play config.
        Assert.Equal(1, GameFixture.Count(game.FileLogWith("copied the heat"), "copied the heat sharing settings from Whole Floor Climate's config (Terrace=True)"));
        Assert.Contains("Terrace = true", File.ReadAllText(game.Play.Config.ConfigFilePath));
        GameFixture.Frames(0.05);
        // Area 3 has heat 1 of its own plus 6 shared, so its temperature is 8 + 7 = 15 and its AC
        // is powered. Area 2 keeps its own heat of 2.
        Assert.Equal(1 + 6, EnvAreaHelper.SumDeviceHeat(3));
        Assert.Equal(8 + 1 + 6, EnvAreaHelper.GetAreaTemperature(3));
        Assert.True(EnvAreaHelper.IsAreaAcPowered(3));
        Assert.Equal(2, EnvAreaHelper.SumDeviceHeat(2));

        var oldMod = Path.Combine(Paths.PluginPath, "WholeFloorClimate.dll");
        // An empty file under the old mod's name is enough to be seen. Changing a Climate setting
        // makes the rules apply again; they then log the old mod and stop sharing, so area 3 drops
        // to its own 1.
        File.WriteAllText(oldMod, "");
        var basement = game.With("Climate", "Basement", true);
        Assert.Contains("Whole Floor Climate is still installed", game.BepInExLog);
        Assert.Equal(1, EnvAreaHelper.SumDeviceHeat(3));
        Assert.False(EnvAreaHelper.IsAreaAcPowered(3));
        // The file is deleted before the setting is put back, because disposing is the change that
        // applies the rules again, and sharing returns with it.
        File.Delete(oldMod);
        basement.Dispose();
        Assert.Equal(1 + 6, EnvAreaHelper.SumDeviceHeat(3));
    }

    [Fact]
    public void Past_the_disaster_every_locked_area_opens()
    {
        var world = BattleLogicWorld.Instance;
        // The fixture's config turns StartWithAllAreasOpen on. So all five area tags are set,
        // 61201 is not running, every warehouse door is gone, and 61210 is refused while 10001
        // still starts.
        Assert.All(new[] { OpenAreas.SecondFloor, OpenAreas.ColdStorage, OpenAreas.RightHut, OpenAreas.LeftHut, OpenAreas.Garage },
            tag => Assert.True(world._TagManager.HasTag(tag)));
        Assert.False(world._DynamicEventManager.IsEventRunning(61201));
        Assert.All(GameHost.WarehouseDoors, door => Assert.Empty(world._AgentManager.GetFurnituresByConfigId(door)));
        Assert.Null(GameHost.CreateEvent(61210));
        Assert.NotNull(GameHost.CreateEvent(10001));
    }

    [Fact]
    public void Before_the_disaster_nothing_opens()
    {
        // Before the disaster the plan and the door list are empty, whatever tags or doors exist.
        // After it, a tag already present is not added again.
        Assert.True(OpenAreas.Plan(3, isBeforeDisaster: true, _ => false).IsEmpty);
        Assert.Empty(OpenAreas.DoorsToRemove(3, isBeforeDisaster: true, _ => true));
        Assert.Equal(["TAG_FLOOR_B1_UNLOCKED"], OpenAreas.Plan(2, false, tag => tag == OpenAreas.SecondFloor).Add);
    }

    [Fact]
    public void Random_weather_rolls_the_same_from_the_same_seed_and_keeps_cold_waves_and_fixed_days()
    {
        // The weather table is reloaded, and frames run long enough for the polled roll to rewrite
        // it.
        GameHost.LoadDailyWeather();
        GameFixture.Frames(2.2);
        var rolled = Weather();
        Assert.Contains(rolled, row => row.Weather is not (1 or 2));
        // Days 10 to 12 keep the cold wave, and days 1 and 50 keep their fixed weather: 1 before
        // noon, 2 from noon on.
        Assert.All(rolled.Where(row => row.Day is >= 10 and <= 12), row => Assert.Equal(GameHost.ColdWave, row.Weather));
        Assert.All(rolled.Where(row => row.Day is 1 or 50), row => Assert.Equal(row.Hour < 12 ? 1 : 2, row.Weather));

        // The seed is unchanged, so a second reload and roll must give the same rows.
        GameHost.LoadDailyWeather();
        GameFixture.Frames(2.2);
        Assert.Equal(rolled, Weather());
    }

    [Fact]
    public void Without_fixed_weather_days_the_weather_stays()
    {
        var anchorDays = DifficultyTools.WeatherAnchorDays;
        // With no fixed-weather days readable, the table must stay as loaded. The old value is
        // restored in finally so later tests get it back.
        DifficultyTools.WeatherAnchorDays = null!;
        try
        {
            GameHost.LoadDailyWeather();
            GameFixture.Frames(2.2);
            Assert.Contains("could not read the game's fixed-weather days, so the weather stays as in the game", game.BepInExLog);
            Assert.All(Weather(), row => Assert.Equal(row.Day is >= 10 and <= 12 ? GameHost.ColdWave : row.Hour < 12 ? 1 : 2, row.Weather));
        }
        finally
        {
            DifficultyTools.WeatherAnchorDays = anchorDays;
        }
    }

    /// <summary>
    /// Rows are sorted by day and then hour, so two reads line up row by row.
    /// </summary>
    private static List<WeatherHour> Weather() => ConfigManager.Instance._Config_DailyWeather_Dict.Values
        .Select(row => new WeatherHour(row._Day_k__BackingField, row._Hour_k__BackingField, row._WeatherID_k__BackingField))
        .OrderBy(row => row.Day).ThenBy(row => row.Hour).ToList();
}
