// Stand-in for the game's battle world: the world singleton and its managers, and the game
// methods the rules hook. Each hooked method does one plain thing the host can see: it reads state
// the host set, returns what it was given, or records its call.
using System.Runtime.CompilerServices;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppSystem.Collections.Generic;

namespace GameCore.HotUpdate.Battle
{
    public sealed class BattleMain : BaseSingleton<BattleMain>
    {
        public bool _IsLoadingFinished { get; set; }

        public bool IsGameOver { get; set; }
    }
}

namespace GameCore.HotUpdate.Battle.Logic
{
    public enum GameMode
    {
        CampaignMode,
        EndlessMode,
    }

    public enum WorldStateType
    {
        BeforeDisaster,
        AfterDisaster,
    }

    public sealed class BattleLogicWorld : BaseSingleton<BattleLogicWorld>
    {
        public bool IsUpdate { get; set; }

        public GameMode GameModeKey { get; set; }

        public TagManager _TagManager { get; set; }

        public GameTimeManager _GameTimeManager { get; set; }

        public DynamicEventManager _DynamicEventManager { get; set; }

        public AgentManager _AgentManager { get; set; }
    }

    public sealed class TagManager : Il2CppObjectBase
    {
        private readonly System.Collections.Generic.HashSet<string> _tags = [];

        public bool HasTag(string tag) => _tags.Contains(tag);

        public void AddTags(List<string> tags) => _tags.UnionWith(tags);

        public void RemoveTags(List<string> tags) => _tags.ExceptWith(tags);
    }

    public sealed class GameTimeManager : Il2CppObjectBase
    {
        public WorldStateType WorldStateType { get; set; }
    }

    public sealed class DynamicEventConfig : Il2CppObjectBase
    {
        public int _EventId_k__BackingField { get; set; }
    }

    public sealed class DynamicEventArgs : Il2CppObjectBase
    {
    }

    public sealed class DynamicEventManager : Il2CppObjectBase
    {
        public System.Collections.Generic.HashSet<int> RunningEvents { get; } = [];

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DynamicEventArgs CreateDynamicEventArgs(DynamicEventConfig config, bool isForced, bool isFromSave, bool isImmediate) => new();

        public bool IsEventRunning(int eventId) => RunningEvents.Contains(eventId);

        public bool CancelTaskEvent(int eventId) => RunningEvents.Remove(eventId);
    }

    public sealed class Furniture(int configId) : Il2CppObjectBase
    {
        public int ConfigId { get; } = configId;

        public bool IsDemolished { get; set; }
    }

    public sealed class AgentManager : Il2CppObjectBase
    {
        public System.Collections.Generic.List<Furniture> Furnitures { get; } = [];

        public List<Furniture> GetFurnituresByConfigId(int configId)
        {
            var found = new List<Furniture>();
            found.AddRange(Furnitures.Where(furniture => furniture.ConfigId == configId && !furniture.IsDemolished));
            return found;
        }
    }

    public static class AE_DisableFurniture
    {
        public static void DemolishFurniture(Furniture furniture) => furniture.IsDemolished = true;
    }

    public static class DifficultyTools
    {
        public static List<int> WeatherAnchorDays { get; set; }
    }

    // A zone's readings as the host set them.
    public sealed record EnvArea(int DeviceHeat, int Temperature, bool IsAcPowered, float FoodDecayScale);

    public static class EnvAreaHelper
    {
        public static System.Collections.Generic.Dictionary<int, EnvArea> Areas { get; } = [];

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int SumDeviceHeat(int areaId) => Areas[areaId].DeviceHeat;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetAreaTemperature(int areaId) => Areas[areaId].Temperature;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsAreaAcPowered(int areaId) => Areas[areaId].IsAcPowered;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetFoodDecayScale(int areaId) => Areas[areaId].FoodDecayScale;
    }

    /// <summary>
    /// Unlike the wrappers Il2CppInterop generates for game classes, which all derive from
    /// Il2CppObjectBase, this class and every non-static class after it in this file are plain
    /// managed objects with no Pointer.
    /// </summary>
    public sealed class FoodPollutionManager
    {
        public int Rounds { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SpreadOneRound() => Rounds++;
    }

    public sealed class PoorAppetiteComponent
    {
        public List<int> _PoorAppetiteList_k__BackingField { get; set; } = new();

        public List<int> _History_k__BackingField { get; set; } = new();

        public bool HasAppetiteLoss { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddHistory(int foodId) => _History_k__BackingField.Add(foodId);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CleanExpiredRecords() => CheckAndUpdateBuff();

        public void CheckAndUpdateBuff() => HasAppetiteLoss = _PoorAppetiteList_k__BackingField.Count > 0;
    }

    public sealed class PhoneSMSManager
    {
        public System.Collections.Generic.List<int> Delivered { get; } = [];

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeliverSMS(int smsId, int delayMinutes) => Delivered.Add(smsId);
    }

    public sealed class WeatherManager
    {
        public int ColdValue { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetColdValue() => ColdValue;
    }

    public sealed class BuffComponent
    {
        public System.Collections.Generic.Dictionary<string, float> Ratios { get; } = [];

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetTalentEffectRatio(string effectConfigName) => Ratios[effectConfigName];
    }

    public static class StrayZombieSettings
    {
        public static System.Collections.Generic.Dictionary<string, string> Values { get; } = [];

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(string key) => Values[key];
    }

    public sealed class StrayZombieManager
    {
        public int Drops { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SpawnKillLoot() => Drops++;
    }

    public sealed class NeighborRescueManager
    {
        public bool IsPastDeadline { get; set; }

        public bool IsDead { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckSurvivalTick()
        {
            if (IsPastDeadline)
            {
                TriggerDeath();
            }

            return IsPastDeadline;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TriggerDeath() => IsDead = true;
    }

    public sealed class GirlCompanionManager
    {
        public bool IsPastDeadline { get; set; }

        public bool IsDead { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckSurvivalTick()
        {
            if (IsPastDeadline)
            {
                TriggerDeath();
            }

            return IsPastDeadline;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TriggerDeath() => IsDead = true;
    }

    public sealed class StrangerSupportManager
    {
        public System.Collections.Generic.List<float> Rolls { get; } = [];

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StepMishap(float mishapMul) => Rolls.Add(mishapMul);
    }
}
