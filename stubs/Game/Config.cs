// Stand-in for the game's singletons, config tables and global settings. The host fills the
// tables as the game would load them; nothing here computes game rules.
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppSystem.Collections.Generic;

namespace GameCore.HotUpdate;

public class BaseSingleton<T> : Il2CppObjectBase where T : BaseSingleton<T>, new()
{
    private static T _instance;

    public static bool IsInstanceCreated => _instance != null;

    // Created on first read, as the game's own getter does.
    public static T Instance => _instance ??= new T();
}

public sealed class ConfigManager : BaseSingleton<ConfigManager>
{
    public Dictionary<string, Config_GlobalSetting> _Config_GlobalSetting_Dict { get; set; } = new();

    public Dictionary<int, Config_Effect> _Config_Effect_Dict { get; set; } = new();

    public Dictionary<int, Config_EnvArea> _Config_EnvArea_Dict { get; set; } = new();

    public Dictionary<int, Config_DailyWeather> _Config_DailyWeather_Dict { get; set; } = new();

    public Dictionary<int, Config_Weather> _Config_Weather_Dict { get; set; } = new();

    public Config_DailyWeather Get_Config_DailyWeather_ByDayHour(int day, int hour) =>
        _Config_DailyWeather_Dict.Values.FirstOrDefault(row => row._Day_k__BackingField == day && row._Hour_k__BackingField == hour);

    public Config_Weather Get_Config_Weather(int id) => _Config_Weather_Dict.TryGetValue(id, out var weather) ? weather : null;
}

public sealed class Config_GlobalSetting : Il2CppObjectBase
{
    public int _Params1_k__BackingField { get; set; }

    public float _Params2_k__BackingField { get; set; }
}

public sealed class Config_Effect : Il2CppObjectBase
{
    public float _FloatValue0_k__BackingField { get; set; }
}

public sealed class Config_EnvArea : Il2CppObjectBase
{
    public bool _DeviceHeat_k__BackingField { get; set; }
}

public sealed class Config_DailyWeather : Il2CppObjectBase
{
    public int _Day_k__BackingField { get; set; }

    public int _Hour_k__BackingField { get; set; }

    public int _WeatherID_k__BackingField { get; set; }
}

public sealed class Config_Weather : Il2CppObjectBase
{
    public int _ColdValue_k__BackingField { get; set; }
}

public sealed class GameSaveManager : BaseSingleton<GameSaveManager>
{
    public GameSave gameSave { get; set; }
}

/// <summary>
/// Unlike an Il2CppInterop wrapper of a game class, which derives from Il2CppObjectBase, this is a
/// plain managed object with no Pointer.
/// </summary>
public sealed class GameSave
{
    public int RebirthChancesUsed { get; set; }

    public int PlayerSelectId { get; set; }
}

// The game's global settings as loaded from the table, with the values the game ships.
public static class GameKey
{
    public static string Key_GlobalSetting_RebirthMaxChances => "RebirthMaxChances";

    // Read from the global setting table's row.
    public static int GlobalSetting_RebirthMaxChances =>
        ConfigManager.Instance._Config_GlobalSetting_Dict[Key_GlobalSetting_RebirthMaxChances]._Params1_k__BackingField;

    public static int _GlobalSetting_RebirthMaxChances { get; set; } = 3;
    public static float _GlobalSetting_RawFoodDebuffRate { get; set; } = 0.4f;
    public static float _GlobalSetting_TiredOfFoodTime { get; set; } = 24f;
    public static float _GlobalSetting_TiredOfFoodTimeAdd { get; set; } = 8f;
    public static float _GlobalSetting_TiredOfFoodTimeMax { get; set; } = 72f;
    public static float _GlobalSetting_TiredOfFoodTimeReduce { get; set; } = 4f;
    public static float _GlobalSetting_TiredOfFood2 { get; set; } = 0.5f;
    public static int _GlobalSetting_FoodPollution_SprayRadius { get; set; } = 1;
    public static int _GlobalSetting_FoodPollution_SprayItemCost { get; set; } = 1;
    public static float _GlobalSetting_FoodPollution_ItemDecayScale { get; set; } = 3f;
    public static float _GlobalSetting_FoodPollution_SpreadIntervalHours { get; set; } = 12f;
    public static float _GlobalSetting_FoodPollution_SpreadIntervalMin { get; set; } = 6f;
    public static int _GlobalSetting_FoodPollution_SpreadItemsMax { get; set; } = 2;
    public static int _GlobalSetting_FoodPollution_SeedCountDay1 { get; set; } = 3;
    public static float _GlobalSetting_RatVisit_BaseChance { get; set; } = 0.1f;
    public static float _GlobalSetting_RatVisit_StepChance { get; set; } = 0.05f;
    public static float _GlobalSetting_RatVisit_MaxChance { get; set; } = 0.7f;
    public static float _GlobalSetting_RatVisit_EscapeSeconds { get; set; } = 20f;
    public static int _GlobalSetting_StrayZombieEnabled { get; set; } = 1;
    public static int _GlobalSetting_StrayZombieMinDay { get; set; } = 7;
    public static int _GlobalSetting_StrayZombieCooldownHours { get; set; } = 4;
    public static int _GlobalSetting_StrayZombieMaxPerDay { get; set; } = 3;
    public static int _GlobalSetting_StrayZombieMaxAlive { get; set; } = 3;
    public static int _GlobalSetting_StrayZombieLootGroupId { get; set; } = 501;
    public static int _GlobalSetting_SiegeElastic_Enable { get; set; } = 1;
    public static int _GlobalSetting_TowerWaveLootCatPerKill { get; set; } = 10;
    public static int _GlobalSetting_TowerWaveLootQtyPerKill { get; set; } = 5;
    public static int _GlobalSetting_TowerWaveLootCatMax { get; set; } = 4;
    public static int _GlobalSetting_TowerWaveLootQtyMax { get; set; } = 20;
    public static int _GlobalSetting_Neighbor_DeathDayBase { get; set; } = 21;
    public static int _GlobalSetting_Companion_DeathDayBase { get; set; } = 21;
    public static float _GlobalSetting_Trust_HungerLoss { get; set; } = 2f;
    public static float _GlobalSetting_Trust_IgnoreLoss { get; set; } = 1f;
    public static float _GlobalSetting_Trust_DailyLossCap { get; set; } = 5f;
    public static float _GlobalSetting_Stranger_MishapW_Rat { get; set; } = 1f;
    public static float _GlobalSetting_Stranger_MishapW_Fire { get; set; } = 1f;
    public static float _GlobalSetting_Stranger_MishapW_Theft { get; set; } = 1f;
    public static float _GlobalSetting_Stranger_MishapW_Facility { get; set; } = 1f;
    public static float _GlobalSetting_Stranger_MishapW_Pest { get; set; } = 1f;
    public static float _GlobalSetting_Stranger_MishapW_Injury { get; set; } = 1f;
    public static float _GlobalSetting_Commission_DailyChance { get; set; } = 0.5f;
    public static float _GlobalSetting_AidPlatform_DailyChance { get; set; } = 0.5f;
    public static float _GlobalSetting_ThinkCD { get; set; } = 120f;
    public static float _GlobalSetting_ThinkIdleTime { get; set; } = 30f;
    public static float _GlobalSetting_GuideRandomTalk { get; set; } = 300f;
    public static float _GlobalSetting_Music_TrackFinish_Morale { get; set; } = 2f;
    public static float _GlobalSetting_Plant_Harvest_Perfect_Morale { get; set; } = 3f;
    public static float _GlobalSetting_Vase_MoraleCap { get; set; } = 10f;
    public static float _GlobalSetting_PickupRange { get; set; } = 1.5f;
    public static float _GlobalSetting_Neighbor_TierDropHours { get; set; } = 48f;
    public static float _GlobalSetting_Companion_TierDropHours { get; set; } = 48f;
    public static float _GlobalSetting_Neighbor_ReturnDelayHourMin { get; set; } = 16f;
    public static float _GlobalSetting_Neighbor_ReturnDelayHourMax { get; set; } = 18f;
    public static float _GlobalSetting_Neighbor_WeakReturnDelayHour { get; set; } = 12f;
    public static float _GlobalSetting_Neighbor_DyingReturnDelayHour { get; set; } = 8f;
    public static float _GlobalSetting_Companion_WeakReturnDelayHour { get; set; } = 12f;
    public static float _GlobalSetting_Companion_DyingReturnDelayHour { get; set; } = 8f;
    public static float _GlobalSetting_Neighbor_CrisisProb { get; set; } = 0.25f;
    public static float _GlobalSetting_Neighbor_GiftValuePerReturn { get; set; } = 10f;
    public static int _GlobalSetting_Neighbor_DislikeAffinityPenalty { get; set; } = 1;
    public static int _GlobalSetting_Companion_DislikeAffinityPenalty { get; set; } = 1;
    public static int _GlobalSetting_Neighbor_StruggleMaxCount { get; set; } = 3;
    public static int _GlobalSetting_Companion_StruggleMaxCount { get; set; } = 3;
    public static float _GlobalSetting_crafting_exp_reduction_params_01 { get; set; } = 0.8f;
    public static float _GlobalSetting_crafting_exp_reduction_params_02 { get; set; } = 0.6f;
    public static float _GlobalSetting_crafting_exp_reduction_params_03 { get; set; } = 0.4f;
    public static float _GlobalSetting_crafting_exp_reduction_params_04 { get; set; } = 0.2f;
}
