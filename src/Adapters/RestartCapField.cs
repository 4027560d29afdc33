/*
 * Keeps the game's restart cap at the value RestartKeeper decides, polling at most once a second
 * from the ticker. Each Tick reads the game's current cap and the restarts used in the save, then
 * asks the keeper whether a write is due. When one is, it writes the cap to both stores and logs
 * the change.
 */
using System;
using GameCore.HotUpdate;
using GameRules.Core;

namespace GameRules.Adapters
{
    // Writes the restart cap the mod chooses to both places the game keeps it: GameKey's global
    // setting and the global-setting table entry, checked once a second
    internal sealed class RestartCapField
    {
        private const float CheckSeconds = 1f;
        private readonly RestartKeeper _keeper;
        private readonly Action<string> _log;
        private float _nextCheckAt;
        private bool _hasLoggedPutBack;

        public RestartCapField(RestartKeeper keeper, Action<string> log)
        {
            _keeper = keeper;
            _log = log;
        }

        public void Tick(float now)
        {
            // _nextCheckAt starts at 0, so the first Tick checks at once; after that, a Tick at
            // 0.5 s, with the next check due at 1.0 s, just returns.
            if (now < _nextCheckAt)
            {
                return;
            }
            _nextCheckAt = now + CheckSeconds;
            int gameMax = GameKey._GlobalSetting_RebirthMaxChances;
            // A cap of zero or less is treated as not loaded yet and is read through the table
            // instead; LoadGameCap gives 0 when the table entry is missing.
            if (gameMax <= 0)
            {
                gameMax = LoadGameCap();
            }
            // A null answer means nothing needs writing this round.
            if (_keeper.Next(gameMax, RestartsUsed()) is not { } write)
            {
                return;
            }
            Write(write.Max);
            Report(write);
        }

        // Null when no save is loaded
        private static int? RestartsUsed() => GameSingleton.Existing<GameSaveManager>()?.gameSave?.RebirthChancesUsed;

        private static void Write(int max)
        {
            GameKey._GlobalSetting_RebirthMaxChances = max;
            Config_GlobalSetting? entry = TableEntry();
            if (entry != null)
            {
                entry._Params1_k__BackingField = max;
            }
        }

        private static int LoadGameCap() => TableEntry() == null ? 0 : GameKey.GlobalSetting_RebirthMaxChances;

        private static Config_GlobalSetting? TableEntry()
        {
            var dict = GameSingleton.Existing<ConfigManager>()?._Config_GlobalSetting_Dict;
            string? key = GameKey.Key_GlobalSetting_RebirthMaxChances;
            // Null when the config manager, its dictionary, the key or the entry is missing.
            return dict != null && key != null && dict.TryGetValue(key, out var entry) ? entry : null;
        }

        private void Report(RestartWrite write)
        {
            if (write.IsPutBack)
            {
                // A put-back is reported only the first time; every other write is reported each
                // time it happens.
                if (!_hasLoggedPutBack)
                {
                    _log($"the restart cap was changed by something else; put back to {write.Max} (reported once)");
                }
                _hasLoggedPutBack = true;
                return;
            }
            _log($"restart cap is now {write.Max}, so {write.GameMax} restarts stay available (the game's own cap is {write.GameMax})");
        }
    }
}
