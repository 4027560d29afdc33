using System;
using System.Collections.Generic;
using GameCore.HotUpdate.Battle.Logic;
using GameRules.Core;
using HarmonyLib;

namespace GameRules.Adapters;

// People (PeopleSettings): with NeverDie the neighbour (NeighborRescueManager) and the
// companion (GirlCompanionManager) are kept alive; their survival check is tracked by a
// DeathGuard and their death is skipped when the guard holds it back. The stranger mishap
// chance (StrangerSupportManager.StepMishap) is scaled or the roll skipped.
//
// Each hook is set up once, only when a setting needs it; later settings take effect in place.
internal static class PeoplePatches
{
    private static readonly DeathGuard NeighbourGuard = new DeathGuard();
    private static readonly DeathGuard CompanionGuard = new DeathGuard();
    private static readonly HashSet<string> LoggedOnce = new HashSet<string>();
    private static float _mishapChance = 1f;
    private static Action<string> _log = _ => { };
    private static bool _isDeathHooked;
    private static bool _isMishapHooked;
    private static bool _hasLoggedNeighbour;
    private static bool _hasLoggedCompanion;

    public static void Use(Harmony harmony, PeopleSettings settings, Action<string> log)
    {
        _log = log;
        _mishapChance = settings.MishapChance;
        NeighbourGuard.Use(settings.NeverDie);
        CompanionGuard.Use(settings.NeverDie);
        if (settings.NeverDie && !_isDeathHooked)
        {
            _isDeathHooked = true;
            HookDeaths(harmony, typeof(NeighborRescueManager), nameof(NeighbourCheck), nameof(NeighbourChecked), nameof(NeighbourDies));
            HookDeaths(harmony, typeof(GirlCompanionManager), nameof(CompanionCheck), nameof(CompanionChecked), nameof(CompanionDies));
        }

        if (settings.MishapChance != 1f && !_isMishapHooked)
        {
            _isMishapHooked = true;
            Hook(harmony, typeof(StrangerSupportManager), nameof(StrangerSupportManager.StepMishap), nameof(ScaleMishapChance));
        }
    }

    private static void HookDeaths(Harmony harmony, Type manager, string checkStarts, string checkEnds, string death)
    {
        Hook(harmony, manager, "CheckSurvivalTick", checkStarts, checkEnds);
        Hook(harmony, manager, "TriggerDeath", death);
    }

    private static void Hook(Harmony harmony, Type type, string target, string? prefix = null, string? postfix = null)
    {
        try
        {
            var original = AccessTools.Method(type, target)
                ?? throw new MissingMethodException(type.Name + "." + target);
            harmony.Patch(original,
                prefix: prefix is null ? null : new HarmonyMethod(typeof(PeoplePatches), prefix),
                postfix: postfix is null ? null : new HarmonyMethod(typeof(PeoplePatches), postfix));
        }
        catch (Exception exception)
        {
            _log("could not hook " + type.Name + "." + target + ", it keeps the game's rules: " + exception.Message);
        }
    }

    // CheckSurvivalTick is bracketed: the guard notes the start (CheckStarts) and settles the
    // result on the way out (CheckResult)
    private static void NeighbourCheck()
    {
        NeighbourGuard.CheckStarts();
    }

    private static void NeighbourChecked(ref bool __result)
    {
        __result = NeighbourGuard.CheckResult(__result);
    }

    private static bool NeighbourDies()
    {
        return AllowsDeath(NeighbourGuard, "the neighbour", ref _hasLoggedNeighbour);
    }

    private static void CompanionCheck()
    {
        CompanionGuard.CheckStarts();
    }

    private static void CompanionChecked(ref bool __result)
    {
        __result = CompanionGuard.CheckResult(__result);
    }

    private static bool CompanionDies()
    {
        return AllowsDeath(CompanionGuard, "the companion", ref _hasLoggedCompanion);
    }

    // A death the guard holds back skips the game's death; the first one per person is logged
    private static bool AllowsDeath(DeathGuard guard, string who, ref bool hasLogged)
    {
        var allows = guard.AllowsDeath();
        if (!allows && !hasLogged)
        {
            hasLogged = true;
            LogOnce("death " + who, who + " would have died; kept alive at the weakest stage (logged once per game start)");
        }

        return allows;
    }

    // Skips the mishap roll outright, or scales its multiplier. A failure keeps the game's
    // chance.
    private static bool ScaleMishapChance(ref float mishapMul)
    {
        try
        {
            if (MishapOdds.SkipsRoll(_mishapChance))
            {
                return false;
            }

            mishapMul = MishapOdds.Multiplier(mishapMul, _mishapChance);
            return true;
        }
        catch (Exception exception)
        {
            LogOnce("mishap failure", "scaling a stranger's mishap chance failed, it keeps the game's chance (logged once): " + exception);
            return true;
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
