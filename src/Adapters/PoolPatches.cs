/*
 * Makes chosen zones share device heat and air conditioning by postfixing three EnvAreaHelper
 * queries that each take a zone id. Each postfix lets the game compute its answer and then, when
 * ShouldPool allows, replaces it with what the PooledClimate derives from that answer. Use stores
 * the climate and the log writers, hooks once per process, starts a background warm-up of the
 * patch code, and registers a ticker check that reads every pooled zone once the game world
 * exists. A failure inside a patch leaves the game's value in place and is logged once for each
 * kind of failure.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using GameRules.Core;
using HarmonyLib;
using Il2CppInterop.Runtime;

namespace GameRules.Adapters
{
    internal static class PoolPatches
    {
        private static bool _isHooked;
        /// <summary>
        /// Starting value with every pool setting off, so a patch that fires before Use still has a
        /// climate to consult rather than null.
        /// </summary>
        private static PooledClimate _climate = new(new HeatPool(PoolSettings.Default), new GameClimate());
        private static Action<string> _log = _ => { };
        /// <summary>
        /// Writer for file-only records: first-change messages go here, while failures go to _log.
        /// </summary>
        private static Action<string> _fileLog = _ => { };
        /// <summary>
        /// Each flag stops a first-change message from being built again once it has been sent.
        /// </summary>
        private static bool _hasLoggedHeat;
        private static bool _hasLoggedWarmth;
        private static bool _hasLoggedAc;
        private static readonly HashSet<string> LoggedOnce = [];

        // Hooks EnvAreaHelper once per process and reads the switches through the climate, so turning a
        // pool off at the next load needs no unhooking: with nothing pooled the patches return immediately
        public static void Use(Harmony harmony, PooledClimate climate, Action<string> log, Action<string> fileLog)
        {
            _climate = climate;
            _log = log;
            _fileLog = fileLog;
            // Returning here skips both the hooking and the closing summary; hooks installed by an
            // earlier Use stay in place and consult the climate just stored.
            if (!climate.Pool.IsActive)
            {
                log("no zone joins Indoor, every zone keeps the game's device heat");
                return;
            }
            if (!_isHooked)
            {
                _isHooked = true;
                // Each target is patched on its own, so one missing method leaves the other two
                // working.
                Hook(harmony, nameof(EnvAreaHelper.SumDeviceHeat), nameof(PoolDeviceHeat), "zones sharing heat add up their device heat");
                Hook(harmony, nameof(EnvAreaHelper.GetAreaTemperature), nameof(AddExtraWarmth), "sharing zones the game gives no device heat get the shared heat");
                Hook(harmony, nameof(EnvAreaHelper.IsAreaAcPowered), nameof(PoolAcPowered), "an AC running in one sharing zone counts for every sharing zone");
                WarmUpInBackground(fileLog);
                // The warm-up check is added together with the hooks, so it is registered once per
                // process however often Use runs.
                RulesTicker.Checks.Add(new OnceReady(IsWorldReady, WarmGameReads).Tick);
            }
            log("device heat is shared by " + climate.Pool.Describe());
        }

        private static void Hook(Harmony harmony, string target, string postfix, string what)
        {
            try
            {
                // All three targets are looked up with a single int parameter, the zone id that
                // the postfixes receive as areaId.
                MethodInfo method = AccessTools.Method(typeof(EnvAreaHelper), target, [typeof(int)])
                    ?? throw new MissingMethodException($"{nameof(EnvAreaHelper)}.{target}(int)");
                harmony.Patch(method, postfix: new HarmonyMethod(typeof(PoolPatches), postfix));
                _log(what);
            }
            catch (Exception ex)
            {
                _log($"could not hook {nameof(EnvAreaHelper)}.{target}, it keeps the game's answers: {ex.Message}");
            }
        }

        // The first call of each method pays its one-time setup cost; preparing them in the background
        // keeps that cost off the game's first temperature read
        private static void WarmUpInBackground(Action<string> fileLog)
        {
            Task.Run(() =>
            {
                try
                {
                    PoolWarmUp.Run();
                    // A name that no longer matches throws out of Prepare and ends the warm-up at
                    // that point; the catch below records it in the file.
                    Prepare(typeof(PoolPatches), nameof(PoolDeviceHeat), nameof(AddExtraWarmth), nameof(PoolAcPowered), nameof(ShouldPool), nameof(LogOnce));
                    Prepare(typeof(GameClimate), nameof(GameClimate.DeviceHeatIn), nameof(GameClimate.TakesDeviceHeat), nameof(GameClimate.IsAcPoweredIn), nameof(GameClimate.CurrentGame));
                    Prepare(typeof(Zones), nameof(Zones.Name));
                }
                catch (Exception ex)
                {
                    fileLog($"warm-up failed, the first temperature read may take a moment longer: {ex.Message}");
                }
            });
        }

        // True tells OnceReady the game world is up, so the zone reads can be warmed
        private static bool IsWorldReady() =>
            GameSingleton.IsCreated<BattleLogicWorld>() && GameSingleton.IsCreated<ConfigManager>();

        // Reads each pooled zone once through the game; a failure goes to the file only
        private static void WarmGameReads()
        {
            try
            {
                GameClimate game = new();
                game.CurrentGame();
                // Members is read when this runs, so it reflects the climate from the latest Use;
                // the values read are discarded, because the reads are made only for their
                // first-call setup.
                foreach (int zone in _climate.Pool.Members)
                {
                    game.TakesDeviceHeat(zone);
                    game.DeviceHeatIn(zone);
                    game.IsAcPoweredIn(zone);
                }
            }
            catch (Exception ex)
            {
                _fileLog($"warming up the zone reads failed, the first shared temperature may take a moment longer: {ex.Message}");
            }
        }

        private static void Prepare(Type type, params string[] names)
        {
            foreach (string name in names)
            {
                // PrepareMethod compiles the method ahead of its first call; GetMethod searches
                // public, non-public, instance and static members.
                RuntimeHelpers.PrepareMethod((type.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                    ?? throw new MissingMethodException(type.Name, name)).MethodHandle);
            }
        }

        private static void PoolDeviceHeat(int areaId, ref int __result)
        {
            if (!ShouldPool(areaId))
            {
                return;
            }
            try
            {
                int own = __result;
                // own is the game's value; the climate receives it and returns the zone's heat as
                // the pool sees it. If DeviceHeat throws, __result is not reassigned and keeps the
                // game's value.
                __result = _climate.DeviceHeat(areaId, own);
                if (__result != own && !_hasLoggedHeat)
                {
                    _hasLoggedHeat = true;
                    LogOnce("heat", $"first shared device heat: {Zones.Name(areaId)} {own} in the game, {__result} shared", _fileLog);
                }
            }
            catch (Exception ex)
            {
                LogOnce("heat failure", $"sharing device heat failed, zones keep the game's heat (logged once): {ex}", _log);
            }
        }

        private static void AddExtraWarmth(int areaId, ref int __result)
        {
            if (!ShouldPool(areaId))
            {
                return;
            }
            try
            {
                int own = __result;
                __result = _climate.Temperature(areaId, own);
                if (__result != own && !_hasLoggedWarmth)
                {
                    _hasLoggedWarmth = true;
                    LogOnce("warmth", $"first shared warmth for a zone the game gives no device heat: {Zones.Name(areaId)} {own} in the game, {__result} with the pool", _fileLog);
                }
            }
            catch (Exception ex)
            {
                LogOnce("warmth failure", $"adding shared warmth failed, zones keep the game's temperature (logged once): {ex}", _log);
            }
        }

        // Asks the pool only when the game finds this zone unpowered
        private static void PoolAcPowered(int areaId, ref bool __result)
        {
            // A zone the game already powers keeps true untouched, so the pool can only turn a
            // false answer into true, never the reverse.
            if (__result || !ShouldPool(areaId))
            {
                return;
            }
            try
            {
                // false is passed as the zone's own answer, because the early return means the
                // game found it unpowered.
                __result = _climate.IsAcPowered(areaId, false);
                if (__result && !_hasLoggedAc)
                {
                    _hasLoggedAc = true;
                    LogOnce("ac", $"first shared AC: {Zones.Name(areaId)} has no AC of its own, an AC in a zone sharing heat with it counts", _fileLog);
                }
            }
            catch (Exception ex)
            {
                LogOnce("ac failure", $"sharing the AC check failed, zones keep the game's answer (logged once): {ex}", _log);
            }
        }

        private static bool ShouldPool(int areaId)
        {
            // While GameClimate.IsReadingGame is set, every patch returns the game's answer
            // unchanged, so a read made during that time sees the game's own value; a zone outside
            // the pool is never altered.
            if (GameClimate.IsReadingGame || !_climate.Pool.Contains(areaId))
            {
                return false;
            }
            try
            {
                // Until the world and the config both exist, the patches leave the game's answers
                // alone.
                return IsWorldReady();
            }
            catch (Exception ex)
            {
                LogOnce("world failure", $"checking the game world failed, zones keep the game's answers (logged once): {ex}", _log);
                return false;
            }
        }

        private static void LogOnce(string key, string message, Action<string> write)
        {
            // Only the key set is locked; write runs outside the lock.
            lock (LoggedOnce)
            {
                if (!LoggedOnce.Add(key))
                {
                    return;
                }
            }
            write(message);
        }
    }
}
