using System;
using System.Collections.Generic;
using System.Reflection;
using GameCore.HotUpdate;
using GameRules.Core;
using HarmonyLib;

namespace GameRules.Adapters;

// Holds the game's global settings (GameKey's static _GlobalSetting_<x> values and the matching
// entries of the config's global setting table) at the rules' values. Once a second each
// changed key is checked: the keeper (TableKeeper) gives the value to write, if any, and both
// the table entry and the static setting are written. A whole-number setting also updates the
// entry's second parameter where the two are kept in step (IntEntry). A key the game has no
// setting for is reported once and left to the game.
internal sealed class GlobalTable
{
    private const float CheckSeconds = 1f;

    private readonly TableKeys _keys;
    private readonly Action<string> _log;
    private float _nextCheckAt;
    private readonly TableKeeper _keeper = new TableKeeper();
    private readonly Dictionary<string, Slot> _slots = new Dictionary<string, Slot>();
    private readonly Dictionary<string, float> _reported = new Dictionary<string, float>();

    public GlobalTable(TableChanges changes, Action<string> log)
    {
        _keys = new TableKeys(changes, _keeper);
        _log = log;
    }

    public void Tick(float now)
    {
        if (now < _nextCheckAt)
        {
            return;
        }

        _nextCheckAt = now + CheckSeconds;
        var keys = _keys.Keys;
        if (keys.Count == 0)
        {
            return;
        }

        var table = GameSingleton.Existing<ConfigManager>()?._Config_GlobalSetting_Dict;
        if (table is null || table.Count == 0)
        {
            return; // the table is not loaded yet; a later tick retries
        }

        var byKey = _keys.ByKey;
        for (var i = 0; i < keys.Count; i++)
        {
            var id = keys[i];
            var slot = SlotFor(id);
            if (slot is null || !table.TryGetValue(slot.TableKey, out var entry) || entry is null)
            {
                continue;
            }

            byKey.TryGetValue(id, out var change);
            var current = slot.IsInt ? entry._Params1_k__BackingField : entry._Params2_k__BackingField;
            var target = _keeper.Target(id, entry.Pointer.ToInt64(), current, change);
            if (target is not float to)
            {
                continue;
            }

            Write(slot, entry, to);
            Report(id, slot, to);
        }
    }

    private static void Write(Slot slot, Config_GlobalSetting entry, float target)
    {
        if (slot.IsInt)
        {
            var whole = (int)Math.Round(target);
            if (entry._Params1_k__BackingField != whole && IntEntry.KeepsParams2InStep(entry._Params1_k__BackingField, entry._Params2_k__BackingField))
            {
                entry._Params2_k__BackingField = whole; // keep the second parameter in step
            }

            if (entry._Params1_k__BackingField != whole)
            {
                entry._Params1_k__BackingField = whole;
            }

            if (slot.GetInt() != whole)
            {
                slot.SetInt(whole);
            }
        }
        else
        {
            if (entry._Params2_k__BackingField != target)
            {
                entry._Params2_k__BackingField = target;
            }

            if (!slot.GetFloat().Equals(target))
            {
                slot.SetFloat(target);
            }
        }
    }

    // Reports a setting's own number once, and again only when the rule moves it on
    private void Report(string key, Slot slot, float target)
    {
        if (_reported.TryGetValue(key, out var before) && before == target)
        {
            return;
        }

        _reported[key] = target;
        var reads = slot.IsInt ? Math.Round(target).ToString() : target.ToString("0.####");
        _log($"{key} is now {reads} (the game's own is {_keeper.GameValue(key):0.####})");
    }

    // The static `_GlobalSetting_<x>` property and the table key from GameKey's
    // `Key_GlobalSetting_<x>` (the key itself when there is none). Null, reported once,
    // when the game lacks the setting or its type is neither int nor float
    private Slot? SlotFor(string key)
    {
        if (_slots.TryGetValue(key, out var existing))
        {
            return existing;
        }

        var property = AccessTools.Property(typeof(GameKey), "_GlobalSetting_" + key);
        var tableKey = AccessTools.Property(typeof(GameKey), "Key_GlobalSetting_" + key)?.GetValue(null) as string ?? key;
        var slot = property is null ? null : Slot.For(property, tableKey);
        if (slot is null)
        {
            _log("could not hook the game value " + key + ": the game has no such setting, so it keeps the game's rule");
        }

        _slots[key] = slot;
        return slot;
    }

    private sealed record Slot(string TableKey, bool IsInt, Func<int> GetInt, Action<int> SetInt, Func<float> GetFloat, Action<float> SetFloat)
    {
        public static Slot? For(PropertyInfo property, string tableKey)
        {
            var get = property.GetGetMethod(true);
            var set = property.GetSetMethod(true);
            if (get is null || !get.IsStatic || set is null || !set.IsStatic)
            {
                return null;
            }

            return property.PropertyType == typeof(int)
                ? new Slot(tableKey, true, (Func<int>)Delegate.CreateDelegate(typeof(Func<int>), get), (Action<int>)Delegate.CreateDelegate(typeof(Action<int>), set), null, null)
                : property.PropertyType == typeof(float)
                    ? new Slot(tableKey, false, null, null, (Func<float>)Delegate.CreateDelegate(typeof(Func<float>), get), (Action<float>)Delegate.CreateDelegate(typeof(Action<float>), set))
                    : null;
        }
    }
}
