/*
 * Sets the catch chance of the effects listed in FoodHealthSettings.SicknessEffects, polling the
 * loaded effect table every two seconds from the ticker. For each effect it finds, TableKeeper
 * works out the chance the effect should hold from its current value and the chosen TableChange. A
 * value that differs is written, and each new value is logged once.
 */
using System;
using System.Collections.Generic;
using GameCore.HotUpdate;
using GameRules.Core;
using Il2CppInterop.Runtime;

namespace GameRules.Adapters
{
    // Writes the chosen catch chance of the two sickness effects into the game's effect table,
    // checked every two seconds; only a value that differs from the effect's is written
    internal sealed class SicknessChanceTable
    {
        private const float CheckSeconds = 2f;
        private static readonly Dictionary<int, string> Names = new()
        {
            [FoodHealthSettings.WindChillEffect] = "Wind Chill",
            [FoodHealthSettings.FeverEffect] = "High Temperature",
        };
        private readonly TableKeeper _keeper = new();
        private readonly Action<string> _log;
        private readonly Dictionary<int, float> _reported = new();
        private IReadOnlyDictionary<int, TableChange> _changes = new Dictionary<int, TableChange>();
        private float _nextCheckAt;

        public SicknessChanceTable(Action<string> log) => _log = log;

        public void Use(IReadOnlyDictionary<int, TableChange> changes)
        {
            _changes = changes;
            // Resetting the timer makes the next Tick apply the new changes at once instead of
            // waiting out the two seconds.
            _nextCheckAt = 0f;
        }

        public void Tick(float now)
        {
            if (now < _nextCheckAt)
            {
                return;
            }
            _nextCheckAt = now + CheckSeconds;
            // When no change is chosen and the keeper holds nothing, there is no work to do, so
            // the table is not read.
            if (_changes.Count == 0 && _keeper.IsEmpty)
            {
                return;
            }
            var dict = GameSingleton.Existing<ConfigManager>()?._Config_Effect_Dict;
            // A missing or empty table means the game's config is not loaded yet; the next check
            // tries again.
            if (dict == null || dict.Count == 0)
            {
                return;
            }
            foreach (int id in FoodHealthSettings.SicknessEffects)
            {
                if (!dict.TryGetValue(id, out var effect) || effect == null)
                {
                    continue;
                }
                // An effect with no chosen change still goes to the keeper, with change left at
                // its default.
                _ = _changes.TryGetValue(id, out var change);
                string key = FoodHealthSettings.EffectKey(id);
                if (_keeper.Target(key, effect.Pointer.ToInt64(), effect._FloatValue0_k__BackingField, change) is not { } chance)
                {
                    continue;
                }
                if (effect._FloatValue0_k__BackingField != chance)
                {
                    effect._FloatValue0_k__BackingField = chance;
                }
                Report(id, key, chance);
            }
        }

        private void Report(int effectId, string key, float chance)
        {
            if (_reported.TryGetValue(effectId, out float reported) && reported == chance)
            {
                return;
            }
            _reported[effectId] = chance;
            // Names must hold an entry for every id in SicknessEffects, or this indexer throws.
            _log($"the chance of catching {Names[effectId]} in a cold wave is now {chance:0.###} (the game's own is {_keeper.GameValue(key):0.###})");
        }
    }
}
