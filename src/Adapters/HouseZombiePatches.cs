using System;
using System.Collections.Generic;
using System.Reflection;
using GameCore.HotUpdate.Battle.Logic;
using GameRules.Core;
using HarmonyLib;

namespace GameRules.Adapters;

// Player house zombies (HouseZombieSettings): blocked house events are declined when the game
// creates them, the weather's cold is scaled, the personal cold resistance gets a bonus, the
// stray zombie leader chance curve is scaled, and a stray zombie kill rolls its loot again.
//
// Each hook is set up once, only when a setting needs it; later settings take effect in place.
// A hook that cannot be set up is reported and the game keeps its rules. Failures at battle
// time are logged once and the game's own result stands.
internal static class HouseZombiePatches
{
    private const string LeaderChanceKey = "StrayZombieLeaderChanceCurve";
    private const string ColdResistEffect = "Buff/AE_PersonalColdResist"; // the personal cold resistance effect

    private static readonly HashSet<string> LoggedOnce = new HashSet<string>();
    private static readonly FirstTime LoggedEvents = new FirstTime();
    private static readonly Random LootRoll = new Random();
    private static HouseZombieSettings _settings = HouseZombieSettings.Game; // replaced with the run's settings
    private static HouseEventBlock _events = HouseEventBlock.Game;
    private static Action<string> _log = _ => { };
    private static MethodInfo? _spawnKillLoot;
    private static bool _isSpawningExtraLoot; // re-entry guard: the extra rolls call the same method
    private static bool _isEventHooked;
    private static bool _isColdHooked;
    private static bool _isResistHooked;
    private static bool _isLeaderHooked;
    private static bool _isLootHooked;

    public static void Use(Harmony harmony, HouseZombieSettings settings, Action<string> log)
    {
        _log = log; // battle-time patches read the current settings
        _settings = settings;
        _events = settings.Events;
        if (_events.BlocksAny && !_isEventHooked) // hooked once; later blocks take effect in place
        {
            _isEventHooked = true;
            Hook(harmony, typeof(DynamicEventManager), nameof(DynamicEventManager.CreateDynamicEventArgs),
                new[] { typeof(DynamicEventConfig), typeof(bool), typeof(bool), typeof(bool) }, prefix: nameof(SkipHouseEvent));
        }

        if (settings.ColdWaveStrength != 1f && !_isColdHooked)
        {
            _isColdHooked = true;
            Hook(harmony, typeof(WeatherManager), nameof(WeatherManager.GetColdValue), Type.EmptyTypes,
                postfix: nameof(ScaleCold));
        }

        if (settings.ColdResistBonus > 0 && !_isResistHooked)
        {
            _isResistHooked = true;
            Hook(harmony, typeof(BuffComponent), nameof(BuffComponent.GetTalentEffectRatio), new[] { typeof(string) }, postfix: nameof(AddColdResist));
        }

        if (settings.StrayZombieLeaderChance != 1f && !_isLeaderHooked)
        {
            _isLeaderHooked = true;
            Hook(harmony, typeof(StrayZombieSettings), nameof(StrayZombieSettings.GetString), new[] { typeof(string) },
                postfix: nameof(ScaleLeaderChance));
        }

        if (settings.RerollsStrayLoot && !_isLootHooked)
        {
            _isLootHooked = true;
            _spawnKillLoot = Hook(harmony, typeof(StrayZombieManager), nameof(StrayZombieManager.SpawnKillLoot), Type.EmptyTypes,
                prefix: nameof(RollStrayLoot));
        }
    }

    private static MethodInfo? Hook(Harmony harmony, Type type, string target, Type?[] parameters, string? prefix = null, string? postfix = null)
    {
        try
        {
            var original = AccessTools.Method(type, target, parameters)
                ?? throw new MissingMethodException(type.Name + "." + target);
            harmony.Patch(original,
                prefix: prefix is null ? null : new HarmonyMethod(typeof(HouseZombiePatches), prefix),
                postfix: postfix is null ? null : new HarmonyMethod(typeof(HouseZombiePatches), postfix));
            return original;
        }
        catch (Exception exception)
        {
            _log("could not hook " + type.Name + "." + target + ", it keeps the game's rules: " + exception.Message);
            return null;
        }
    }

    // A blocked house event is declined when created: the creation hands back null and the
    // game's method does not run. Each blocked event is logged once.
    private static bool SkipHouseEvent(DynamicEventConfig config, ref DynamicEventArgs __result)
    {
        try
        {
            if (config is null)
            {
                return true;
            }

            var id = config._EventId_k__BackingField;
            if (!_events.BlocksEvent(id))
            {
                return true;
            }

            __result = null!;
            if (LoggedEvents.Of(id))
            {
                _log("held back event " + id + " (logged once per event)");
            }

            return false;
        }
        catch (Exception exception)
        {
            LogOnce("event failure", "checking a house event failed, events go ahead as in the game (logged once): " + exception);
            return true;
        }
    }

    // The weather's cold scaled by the setting's strength (ColdWaveScale.Cold); a failure
    // keeps the game's value.
    private static void ScaleCold(ref int __result)
    {
        try
        {
            __result = ColdWaveScale.Cold(__result, _settings.ColdWaveStrength);
        }
        catch (Exception exception)
        {
            LogOnce("cold failure", "scaling the weather's cold failed, it is as cold as in the game (logged once): " + exception);
        }
    }

    // Only the personal cold resistance effect's ratio is raised by the bonus
    // (ColdWaveScale.ResistTiers); every other effect keeps the game's ratio.
    private static void AddColdResist(string effectConfigName, ref float __result)
    {
        try
        {
            if (effectConfigName != ColdResistEffect)
            {
                return;
            }

            __result = ColdWaveScale.ResistTiers(__result, _settings.ColdResistBonus);
        }
        catch (Exception exception)
        {
            LogOnce("resist failure", "adding cold resistance failed, it is the game's own (logged once): " + exception);
        }
    }

    // The stray zombie leader chance curve, scaled by the setting (StrayZombieOdds.LeaderCurve).
    private static void ScaleLeaderChance(string key, ref string __result)
    {
        try
        {
            if (key != LeaderChanceKey)
            {
                return;
            }

            __result = StrayZombieOdds.LeaderCurve(__result, _settings.StrayZombieLeaderChance);
        }
        catch (Exception exception)
        {
            LogOnce("leader failure", "scaling the stray zombie leader chance failed, it is the game's own (logged once): " + exception);
        }
    }

    // The number of loot rolls for a kill: none skips the game's drop, each roll past the first
    // calls the manager's own drop method again. A failure keeps the game's single drop.
    private static bool RollStrayLoot(StrayZombieManager __instance)
    {
        if (_isSpawningExtraLoot)
        {
            return true;
        }

        try
        {
            var rolls = _settings.RerollsStrayLoot
                ? StrayZombieOdds.LootRolls(_settings.StrayZombieLoot, LootRoll.NextDouble())
                : 1;
            if (rolls == 0)
            {
                return false; // no rolls: the kill drops nothing
            }

            SpawnExtraLoot(__instance, rolls - 1);
        }
        catch (Exception exception)
        {
            LogOnce("loot failure", "rolling extra stray zombie loot failed, it drops the game's loot (logged once): " + exception);
        }

        return true;
    }

    private static void SpawnExtraLoot(StrayZombieManager manager, int extraRolls)
    {
        if (extraRolls <= 0 || _spawnKillLoot is null)
        {
            return;
        }

        _isSpawningExtraLoot = true;
        try
        {
            for (var i = 0; i < extraRolls; i++)
            {
                _spawnKillLoot.Invoke(manager, null);
            }
        }
        finally
        {
            _isSpawningExtraLoot = false;
        }
    }

    private static void LogOnce(string key, string message)
    {
        lock (LoggedOnce)
        {
            if (!LoggedOnce.Add(key))
            {
                return;
            }
        }

        _log(message);
    }
}
