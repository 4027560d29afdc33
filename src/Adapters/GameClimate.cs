/*
 * READS ZONE HEAT AND POWER THROUGH THE GAME'S OWN HELPERS, A ZONE'S DEVICE HEAT FLAG FROM THE
 * LOADED CONFIG, AND THE POINTERS OF THE CURRENT WORLD AND ZONE TABLE. WHILE A HELPER RUNS, A
 * PER-THREAD FLAG IS RAISED AND THEN PUT BACK TO ITS EARLIER VALUE. A READ NESTED INSIDE ANOTHER
 * THEREFORE LEAVES THE FLAG RAISED UNTIL THE OUTER READ ENDS.
 */
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using GameRules.Core;

namespace GameRules.Adapters;

// ASKING THE GAME ITS OWN ANSWER, INSTEAD OF REBUILDING ONE.
internal sealed partial class GameClimate : IGameClimate
{
    // SET WHILE ONE OF THE CALLS BELOW IS READING THE GAME.
    [ThreadStatic] private static bool _isReadingGame;
    public static bool IsReadingGame => _isReadingGame;

    // THE GAME'S SUM OF THE ZONE'S DEVICE HEAT.
    public int DeviceHeatIn(int zone)
    {
        var was = StartReading();
        try
        {
            return EnvAreaHelper.SumDeviceHeat(zone);
        }
        finally
        {
            // RESTORED IN finally, SO A HELPER THAT THROWS STILL PUTS THE FLAG BACK.
            _isReadingGame = was;
        }
    }

    // WHETHER A ZONE TAKES DEVICE HEAT: THE CONFIG'S FLAG, NULL WHEN THE ZONE IS UNKNOWN.
    public bool? TakesDeviceHeat(int zone)
    {
        var zones = GameSingleton.Existing<ConfigManager>()?._Config_EnvArea_Dict;
        // ALSO NULL WHEN THE CONFIG MANAGER IS NOT CREATED OR THE ZONE'S RECORD IS NULL. THIS READ
        // DOES NOT RAISE THE FLAG.
        return zones is not null && zones.TryGetValue(zone, out var record) && record is not null
            ? record._DeviceHeat_k__BackingField
            : null;
    }

    // WHETHER THE AREA HAS ELECTRIC POWER, AS THE GAME SAYS.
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

    // THE WORLD AND THE ZONE TABLE IN USE RIGHT NOW
    public LoadedGame CurrentGame()
        => new LoadedGame((nint)GameSingleton.Pointer<BattleLogicWorld>(),
            (nint)ZoneTable.Pointer(GameSingleton.Pointer<ConfigManager>()));

    // THE CONFIG'S ZONE DICTIONARY
    private static partial class ZoneTable
    {
        /// <summary>
        /// READ ONCE FOR THE TYPE. IT IS ZERO WHEN THE FIELD IS NOT FOUND OR THE LOOKUP THROWS.
        /// </summary>
        private static readonly int Offset = ReadOffset();

        // THE DICTIONARY'S POINTER, READ AT Offset FROM THE CONFIG MANAGER'S. ZERO WITHOUT EITHER.
        public static unsafe nint Pointer(nint config)
            => config == 0 || Offset == 0 ? 0 : *(nint*)(config + Offset);

        private static int ReadOffset()
        {
            try
            {
                var field = IL2CPP.GetIl2CppField(Il2CppClassPointerStore<ConfigManager>.NativeClassPtr, "_Config_EnvArea_Dict");
                return field == System.IntPtr.Zero ? 0 : (int)IL2CPP.il2cpp_field_get_offset(field);
            }
            catch (System.Exception)
            {
                return 0;
            }
        }
    }

    private static bool StartReading()
    {
        // E.G. AN OUTER READ SEES FALSE, AN INNER READ SEES TRUE AND RESTORES TRUE, AND THE OUTER
        // READ THEN RESTORES FALSE.
        var was = _isReadingGame;
        _isReadingGame = true;
        return was;
    }
}
