/*
 * When food fatigue is off, stops the appetite component from recording meals. After its expiry
 * cleanup, it empties what the component still holds and recounts its buffs. Use sets the shared
 * flag on every call but patches only once. Both patches read the flag each time they run, so
 * turning it off later lets the game's code run again without unpatching.
 */
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using HarmonyLib;

namespace GameRules.Adapters;

// Food fatigue off: the meal count is skipped and the Appetite Loss a character already has is cleared.
internal static class FoodFatiguePatches
{
    private static bool _isFatigueOff;
    private static bool _isHooked;
    private static readonly HashSet<string> LoggedOnce = new HashSet<string>();
    private static Action<string> _log = _ => { };

    public static void Use(Harmony harmony, bool noFoodFatigue, Action<string> log)
    {
        _log = log;
        _isFatigueOff = noFoodFatigue;
        // E.g. a first Use(false) installs nothing, a later Use(true) patches, and a Use(false)
        // after that only clears the flag.
        if (!noFoodFatigue || _isHooked)
        {
            return;
        }
        // Set before patching, so a hook that fails is not tried again on a later call.
        _isHooked = true;

        // Only the meal count is taken away, nothing else in this component is
        Hook(harmony, nameof(PoorAppetiteComponent.AddHistory), new[] { typeof(int) }, nameof(SkipMealCount), null);
        Hook(harmony, nameof(PoorAppetiteComponent.CleanExpiredRecords), Type.EmptyTypes,
            null, nameof(ClearFatigue));
    }

    private static void Hook(Harmony harmony, string target, Type[] parameters, string prefix = null, string postfix = null)
    {
        try
        {
            // The parameter types pick the overload. A failure is logged here, so the other hook
            // is still tried.
            var method = AccessTools.Method(typeof(PoorAppetiteComponent), target, parameters)
                ?? throw new MissingMethodException(nameof(PoorAppetiteComponent) + "." + target);
            harmony.Patch(method,
                prefix: prefix == null ? null : new HarmonyMethod(typeof(FoodFatiguePatches), prefix),
                postfix: postfix == null ? null : new HarmonyMethod(typeof(FoodFatiguePatches), postfix));
        }
        catch (Exception e)
        {
            _log("could not hook " + nameof(PoorAppetiteComponent) + "." + target
                + ", food fatigue works as in the game: " + e.Message);
        }
    }

    // Returning false stops the original, so nothing is added to the history and nothing is counted
    private static bool SkipMealCount() => !_isFatigueOff;

    // Empties the list the original left behind (its own cleanup runs right before this), clears the
    // history too and recounts the buffs.
    private static void ClearFatigue(PoorAppetiteComponent __instance)
    {
        try
        {
            if (!_isFatigueOff || __instance is null)
            {
                return;
            }
            var list = __instance._PoorAppetiteList_k__BackingField;
            // An empty or missing list returns here, so the buff recount and the log line happen
            // only when something was cleared.
            if (list is null || list.Count == 0)
            {
                return;
            }
            list.Clear();
            __instance._History_k__BackingField?.Clear();
            // Runs after both clears, so the recount sees empty records.
            __instance.CheckAndUpdateBuff();
            LogOnce("cleared", "cleared the Appetite Loss the character already had (logged once)");
        }
        catch (Exception e)
        {
            LogOnce("clear failure", "clearing Appetite Loss failed, it wears off as in the game (logged once): " + e);
        }
    }

    private static void LogOnce(string key, string message)
    {
        // The lock guards only the set. The message is written outside it, at most once per key.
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
