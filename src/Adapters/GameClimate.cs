/*
 * Reads zone heat and power through the game's own helpers, a zone's device heat flag from the
 * loaded config, and the pointers of the current world and zone table. While a helper runs, a
 * per-thread flag is raised and then put back to its earlier value. A read nested inside another
 * therefore leaves the flag raised until the outer read ends.
 */
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using GameRules.Core;

namespace GameRules.Adapters;

// Asking the game its own answer, instead of rebuilding one.
internal sealed partial class GameClimate : IGameClimate
{
    // Set while one of the calls below is reading the game.
    [ThreadStatic] private static bool _isReadingGame;
    public static bool IsReadingGame => _isReadingGame;

    // The game's sum of the zone's device heat.
    public int DeviceHeatIn(int zone)
    {
        var was = StartReading();
        try
        {
            return EnvAreaHelper.SumDeviceHeat(zone);
        }
        finally
        {
            // Restored in finally, so a helper that throws still puts the flag back.
            _isReadingGame = was;
        }
    }

    // Whether a zone takes device heat: the config's flag, null when the zone is unknown.
    public bool? TakesDeviceHeat(int zone)
    {
        var zones = GameSingleton.Existing<ConfigManager>()?._Config_EnvArea_Dict;
        // Also null when the config manager is not created or the zone's record is null. This read
        // does not raise the flag.
        return zones is not null && zones.TryGetValue(zone, out var record) && record is not null
            ? record._DeviceHeat_k__BackingField
            : null;
    }

    // Whether the area has electric power, as the game says.
    public bool IsAcPoweredIn(int zone)
    {
        var was = StartReading();
        try
        {
            return EnvAreaHelper.IsAreaAcPowered(zone);
        }
        finally
        {
            _isReadingGame = was;
        }
    }

    // The world and the zone table in use right now
    public LoadedGame CurrentGame()
        => new LoadedGame(GameSingleton.Pointer<BattleLogicWorld>(),
            ZoneTable.Pointer(GameSingleton.Pointer<ConfigManager>()));

    // The config's zone dictionary
    private static partial class ZoneTable
    {
        /// <summary>
        /// Read once for the type. It is zero when the field is not found or the lookup throws.
        /// </summary>
        private static readonly int Offset = ReadOffset();

        // The dictionary's pointer, read at Offset from the config manager's. Zero without either.
        public static unsafe nint Pointer(nint config)
            => config == 0 || Offset == 0 ? 0 : *(nint*)(config + Offset);

        private static int ReadOffset()
        {
            try
            {
                var field = IL2CPP.GetIl2CppField(Il2CppClassPointerStore<ConfigManager>.NativeClassPtr, "_Config_EnvArea_Dict");
                return field == IntPtr.Zero ? 0 : (int)IL2CPP.il2cpp_field_get_offset(field);
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }

    private static bool StartReading()
    {
        // E.g. an outer read sees false, an inner read sees true and restores true, and the outer
        // read then restores false.
        var was = _isReadingGame;
        _isReadingGame = true;
        return was;
    }
}
