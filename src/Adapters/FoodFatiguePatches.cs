/*
 * WHEN FOOD FATIGUE IS OFF, STOPS THE APPETITE COMPONENT FROM RECORDING MEALS. AFTER ITS EXPIRY
 * CLEANUP, IT EMPTIES WHAT THE COMPONENT STILL HOLDS AND RECOUNTS ITS BUFFS. Use SETS THE SHARED
 * FLAG ON EVERY CALL BUT PATCHES ONLY ONCE. BOTH PATCHES READ THE FLAG EACH TIME THEY RUN, SO
 * TURNING IT OFF LATER LETS THE GAME'S CODE RUN AGAIN WITHOUT UNPATCHING.
 */
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using HarmonyLib;

namespace GameRules.Adapters;

// FOOD FATIGUE OFF: THE MEAL COUNT IS SKIPPED AND THE APPETITE LOSS A CHARACTER ALREADY HAS IS CLEARED.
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
        // E.G. A FIRST Use(false) INSTALLS NOTHING, A LATER Use(true) PATCHES, AND A Use(false)
        // AFTER THAT ONLY CLEARS THE FLAG.
        if (!noFoodFatigue || _isHooked)
        {
            return;
        }
        // SET BEFORE PATCHING, SO A HOOK THAT FAILS IS NOT TRIED AGAIN ON A LATER CALL.
        _isHooked = true;

        // ONLY THE MEAL COUNT IS TAKEN AWAY, NOTHING ELSE IN THIS COMPONENT IS
        Hook(harmony, nameof(PoorAppetiteComponent.AddHistory), new[] { typeof(int) }, nameof(SkipMealCount), null);
        Hook(harmony, nameof(PoorAppetiteComponent.CleanExpiredRecords), System.Type.EmptyTypes,
            null, nameof(ClearFatigue));
    }

    private static void Hook(Harmony harmony, string target, System.Type[] parameters, string prefix = null, string postfix = null)
    {
        try
        {
            // THE PARAMETER TYPES PICK THE OVERLOAD. A FAILURE IS LOGGED HERE, SO THE OTHER HOOK
            // IS STILL TRIED.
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

    // RETURNING FALSE STOPS THE ORIGINAL, SO NOTHING IS ADDED TO THE HISTORY AND NOTHING IS COUNTED
    private static bool SkipMealCount() => !_isFatigueOff;

    // EMPTIES THE LIST THE ORIGINAL LEFT BEHIND (ITS OWN CLEANUP RUNS RIGHT BEFORE THIS), CLEARS THE
    // HISTORY TOO AND RECOUNTS THE BUFFS.
    private static void ClearFatigue(PoorAppetiteComponent __instance)
    {
        try
        {
            if (!_isFatigueOff || __instance is null)
            {
                return;
            }
            var list = __instance._PoorAppetiteList_k__BackingField;
            // AN EMPTY OR MISSING LIST RETURNS HERE, SO THE BUFF RECOUNT AND THE LOG LINE HAPPEN
            // ONLY WHEN SOMETHING WAS CLEARED.
            if (list is null || list.Count == 0)
            {
                return;
            }
            list.Clear();
            __instance._History_k__BackingField?.Clear();
            // RUNS AFTER BOTH CLEARS, SO THE RECOUNT SEES EMPTY RECORDS.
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
        // THE LOCK GUARDS ONLY THE SET. THE MESSAGE IS WRITTEN OUTSIDE IT, AT MOST ONCE PER KEY.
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
