/*
 * Applies two food rules through Harmony: a prefix on FoodPollutionManager.SpreadOneRound that can
 * skip a round of mold spread, and a postfix on EnvAreaHelper.GetFoodDecayScale that rescales the
 * value the game returns. Use copies the settings into static fields and patches each method at
 * most once. The patches read those fields on every call, so a later Use changes what they do
 * without patching again. Failures are logged rather than thrown, and LogOnce keeps a repeated
 * failure from flooding the log.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using GameRules.Core;
using HarmonyLib;

namespace GameRules.Adapters
{
    // The rule-toggle patches: a prefix that stops mold spreading and a postfix that scales food decay
    internal static class RulePatches
    {
        private static bool _isMoldStopped;
        private static float _spoilageSpeed = 1f;
        private static bool _isMoldHooked;
        private static bool _isSpoilageHooked;
        /// <summary>
        /// Does nothing until Use supplies a writer, so a patch that fires earlier logs nothing.
        /// </summary>
        private static Action<string> _log = _ => { };
        private static bool _hasLoggedScale;
        // One failure message per problem: a patch runs on every food decay read
        private static readonly HashSet<string> LoggedOnce = new();

        // Hooks each rule whose setting is on, once per process, rather than adding or removing a patch
        // on each apply
        public static void Use(Harmony harmony, RuleSettings settings, Action<string> log)
        {
            _log = log;
            _isMoldStopped = settings.StopMoldSpread;
            _spoilageSpeed = settings.SpoilageSpeed;
            // The flag is set before patching, so a hook that fails is not tried again on a later
            // Use.
            if (settings.StopMoldSpread && !_isMoldHooked)
            {
                _isMoldHooked = true;
                Hook(harmony, typeof(FoodPollutionManager), nameof(FoodPollutionManager.SpreadOneRound), Type.EmptyTypes, prefix: nameof(SkipMoldSpread));
            }
            if (settings.ChangesSpoilage && !_isSpoilageHooked)
            {
                _isSpoilageHooked = true;
                Hook(harmony, typeof(EnvAreaHelper), nameof(EnvAreaHelper.GetFoodDecayScale), [typeof(int)], postfix: nameof(ScaleFoodDecay));
            }
            log(settings.StopMoldSpread ? "mold no longer spreads to food nearby; mold already there still clears as in the game" : "mold spreads as in the game");
            log(settings.ChangesSpoilage ? $"food in every room spoils at {settings.SpoilageSpeed:0.##}x the game's speed" : "food spoils at the game's speed");
        }

        // Any patch the game's own signatures don't match keeps the game's rule rather than breaking the game
        private static void Hook(Harmony harmony, Type type, string target, Type[] parameters, string? prefix = null, string? postfix = null)
        {
            try
            {
                // AccessTools.Method returns null when no method matches the name and parameter
                // types; the throw sends that case to the same logged path as a failing Patch.
                MethodInfo method = AccessTools.Method(type, target, parameters)
                    ?? throw new MissingMethodException($"{type.Name}.{target}");
                harmony.Patch(method, prefix == null ? null : new HarmonyMethod(typeof(RulePatches), prefix), postfix == null ? null : new HarmonyMethod(typeof(RulePatches), postfix));
            }
            catch (Exception ex)
            {
                _log($"could not hook {type.Name}.{target}, it keeps the game's rules: {ex.Message}");
            }
        }

        /// <summary>
        /// Harmony skips the original when a prefix returns false, so each spread round is dropped
        /// while _isMoldStopped is set; if a later Use clears the flag, the prefix returns true and
        /// the game's round runs.
        /// </summary>
        private static bool SkipMoldSpread() => !_isMoldStopped;

        /// <summary>
        /// Harmony binds areaId by name to the patched method's int argument, and __result to its
        /// return value.
        /// </summary>
        private static void ScaleFoodDecay(int areaId, ref float __result)
        {
            try
            {
                float before = __result;
                // If Apply throws, __result has not been assigned yet, so the game's decay scale
                // stands.
                __result = SpoilageScale.Apply(before, _spoilageSpeed);
                if (__result != before && !_hasLoggedScale)
                {
                    _hasLoggedScale = true;
                    LogOnce("spoilage", $"first scaled food decay: zone {areaId} {before:0.###} in the game, {__result:0.###} with the mod");
                }
            }
            catch (Exception ex)
            {
                LogOnce("spoilage failure", $"scaling food decay failed, food keeps the game's speed (logged once): {ex}");
            }
        }

        private static void LogOnce(string key, string message)
        {
            // Only the key set is locked; the message is written outside the lock, so a slow
            // writer does not hold up other callers.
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
}
