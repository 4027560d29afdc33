// The host's part, as BepInEx and the game do it: lays out the game folder, lists the loaded
// plug-ins, sets up a campaign in the stand-in game as the game would load it, loads the plug-in
// and runs engine frames.
using System.Diagnostics;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle;
using GameCore.HotUpdate.Battle.Logic;
using UnityEngine;

namespace GameRules.Example;

// The game objects a campaign plays through, beside the game's singletons.
public sealed record Campaign(
    FoodPollutionManager Mold, PoorAppetiteComponent Appetite, PhoneSMSManager Phone, WeatherManager Weather,
    BuffComponent Buffs, StrayZombieManager StrayZombies, NeighborRescueManager Neighbour,
    GirlCompanionManager Companion, StrangerSupportManager Strangers);

/// <summary>
/// Builds the game state the plug-in reads. LayOut must run before Load because the plug-in's base
/// constructor builds its config path from Paths. SetUpCampaign fills the ConfigManager and
/// BattleLogicWorld singletons, so it must run before Load and RunFrames to have that state in
/// place.
/// </summary>
public static class GameHost
{
    /// <summary>
    /// The key LayOut adds to or removes from the chainloader's plug-in list, so the same run can
    /// be made with or without the toolkit listed.
    /// </summary>
    public const string ToolkitGuid = "com.dev.survivallog.exiledtoolkit";
    /// <summary>
    /// The weather id for days 10 to 12 in LoadDailyWeather, and the only weather row given a cold
    /// value (4) in SetUpCampaign.
    /// </summary>
    public const int ColdWave = 20;
    /// <summary>
    /// Furniture config ids. SetUpCampaign puts one undemolished Furniture per id into the agent
    /// manager.
    /// </summary>
    public static readonly int[] WarehouseDoors = [341, 387, 347, 351];

    public static void LayOut(string gameFolder, bool withToolkit)
    {
        // Made absolute, so the config and plugin folders derived from it are absolute too.
        Paths.BepInExRootPath = Path.GetFullPath(Path.Combine(gameFolder, "BepInEx"));
        Directory.CreateDirectory(Paths.ConfigPath);
        Directory.CreateDirectory(Paths.PluginPath);
        // The chainloader list is a shared singleton. The indexer overwrites instead of throwing,
        // and Remove does nothing when the key is absent, so LayOut can be called again with
        // either flag.
        if (withToolkit)
        {
            IL2CPPChainloader.Instance.Plugins[ToolkitGuid] = new PluginInfo();
        }
        else
        {
            IL2CPPChainloader.Instance.Plugins.Remove(ToolkitGuid);
        }
    }

    public static Plugin Load()
    {
        var plugin = new Plugin();
        plugin.Load();
        return plugin;
    }

    public static void RunFrames(TimeSpan length)
    {
        var clock = Stopwatch.StartNew();
        // Runs by wall-clock time, not by frame count. With the 5 ms sleep, 3 seconds gives at
        // most about 600 frames, and fewer when frames take time.
        while (clock.Elapsed < length)
        {
            PlayerLoop.RunFrame();
            Thread.Sleep(5);
        }
    }

    // A Warehouse Manager's campaign past the disaster, with two restarts used.
    public static Campaign SetUpCampaign()
    {
        var config = ConfigManager.Instance;
        // Copies each static GameKey property named _GlobalSetting_X into the config under X. For
        // example, _GlobalSetting_RebirthMaxChances becomes RebirthMaxChances. An int property
        // stores its value in both Params1 and Params2; any other type gets Params1 0. A value
        // Convert.ToSingle cannot read throws.
        foreach (var setting in typeof(GameKey).GetProperties().Where(property => property.Name.StartsWith("_GlobalSetting_")))
        {
            var value = Convert.ToSingle(setting.GetValue(null));
            config._Config_GlobalSetting_Dict[setting.Name["_GlobalSetting_".Length..]] = new Config_GlobalSetting
            {
                _Params1_k__BackingField = setting.PropertyType == typeof(int) ? (int)value : 0,
                _Params2_k__BackingField = value,
            };
        }

        config._Config_Effect_Dict[200010011] = new Config_Effect { _FloatValue0_k__BackingField = 0.4f };
        config._Config_Effect_Dict[200010012] = new Config_Effect { _FloatValue0_k__BackingField = 0.3f };
        // Indoor, Sunroom, Terrace, Cold storage, Basement: the Terrace takes no device heat.
        EnvArea[] zones = [new(6, 18, true, 1f), new(2, 15, false, 1.2f), new(1, 8, false, 0.8f), new(0, 2, false, 0.3f), new(3, 12, false, 0.6f)];
        // Zone ids run from 1 to 5, while the array index is zone - 1. For example, zone 3 reads
        // zones[2], the Terrace, which is the one zone whose config row gets DeviceHeat false.
        for (var zone = 1; zone <= zones.Length; zone++)
        {
            EnvAreaHelper.Areas[zone] = zones[zone - 1];
            config._Config_EnvArea_Dict[zone] = new Config_EnvArea { _DeviceHeat_k__BackingField = zone != 3 };
        }

        // Seven weather rows. Only ColdWave gets a cold value of 4, matching the WeatherManager's
        // ColdValue set below.
        foreach (var weather in new[] { 1, 2, 3, 10, 11, 12, ColdWave })
        {
            config._Config_Weather_Dict[weather] = new Config_Weather { _ColdValue_k__BackingField = weather == ColdWave ? 4 : 0 };
        }

        LoadDailyWeather();
        DifficultyTools.WeatherAnchorDays = [1, 50];
        StrayZombieSettings.Values["StrayZombieLeaderChanceCurve"] = "1:0,15:0.3";
        GameSaveManager.Instance.gameSave = new GameSave { RebirthChancesUsed = 2, PlayerSelectId = 3 };
        BattleMain.Instance._IsLoadingFinished = true;

        var world = BattleLogicWorld.Instance;
        world.IsUpdate = true;
        world.GameModeKey = GameMode.CampaignMode;
        world._TagManager = new TagManager();
        world._GameTimeManager = new GameTimeManager { WorldStateType = WorldStateType.AfterDisaster };
        world._DynamicEventManager = new DynamicEventManager();
        // Event 61201 is marked as already running.
        world._DynamicEventManager.RunningEvents.Add(61201);
        world._AgentManager = new AgentManager();
        world._AgentManager.Furnitures.AddRange(WarehouseDoors.Select(door => new Furniture(door)));

        var appetite = new PoorAppetiteComponent();
        appetite._PoorAppetiteList_k__BackingField.Add(7);
        var buffs = new BuffComponent();
        buffs.Ratios["Buff/AE_PersonalColdResist"] = 15f;
        buffs.Ratios["Buff/AE_Stamina"] = 1f;
        // The neighbour and companion start past their deadlines, so the stub's CheckSurvivalTick
        // reports a death for them when nothing intercepts the call.
        return new Campaign(new FoodPollutionManager(), appetite, new PhoneSMSManager(), new WeatherManager { ColdValue = 4 }, buffs,
            new StrayZombieManager(), new NeighborRescueManager { IsPastDeadline = true }, new GirlCompanionManager { IsPastDeadline = true },
            new StrangerSupportManager());
    }

    // The story's weather, loaded as new rows: days 10 to 12 bring a cold wave, and the host lists
    // days 1 and 50 as fixed-weather days.
    public static void LoadDailyWeather()
    {
        // The key is day * 100 + hour; for example, day 11 at hour 5 is 1105. Hours stay below
        // 100, so keys never collide, and days 1 to 100 give 2,400 rows. Outside days 10 to 12,
        // weather is 1 before noon and 2 from noon on.
        var rows = new Il2CppSystem.Collections.Generic.Dictionary<int, Config_DailyWeather>();
        for (var day = 1; day <= 100; day++)
        {
            for (var hour = 0; hour < 24; hour++)
            {
                rows[day * 100 + hour] = new Config_DailyWeather
                {
                    _Day_k__BackingField = day, _Hour_k__BackingField = hour,
                    _WeatherID_k__BackingField = day is >= 10 and <= 12 ? ColdWave : hour < 12 ? 1 : 2,
                };
            }
        }

        // Replaces the whole table instead of merging into it.
        ConfigManager.Instance._Config_DailyWeather_Dict = rows;
    }

    /// <summary>
    /// All three flags are passed as false. The stub's CreateDynamicEventArgs always returns a new
    /// object, so a null seen by Program did not come from that body.
    /// </summary>
    public static DynamicEventArgs? CreateEvent(int eventId) =>
        BattleLogicWorld.Instance._DynamicEventManager.CreateDynamicEventArgs(new DynamicEventConfig { _EventId_k__BackingField = eventId }, false, false, false);
}
