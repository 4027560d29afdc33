using System;
using System.Collections.Generic;
using GameCore.HotUpdate.Battle.Logic;
using GameRules.Core;
using HarmonyLib;

namespace GameRules.Adapters;

// The plague (PlagueBlock): a creation request for a blocked plague event is declined,
// depending on whether the plague is underway. The flag is the game's own tag
// (BattleLogicWorld's TagManager, HasTag("CRISIS_PLAGUE_ACTIVE")).
internal static class PlaguePatches
{
    private const string PlagueTag = "CRISIS_PLAGUE_ACTIVE"; // the tag the plague events check and clean up

    private static readonly HashSet<string> LoggedOnce = new HashSet<string>();
    private static readonly FirstTime LoggedEvents = new FirstTime();
    private static PlagueBlock _block = PlagueBlock.Game;
    private static Action<string> _log = _ => { };
    private static bool _isHooked;

    public static void Use(Harmony harmony, PlagueBlock block, Action<string> log)
    {
        _block = block;
        _log = log;
        if (!block.BlocksAny)
        {
            return;
        }

        if (_isHooked)
        {
            return;
        }

        _isHooked = true;
        Hook(harmony);
    }

    private static void Hook(Harmony harmony)
    {
        try
        {
            var original = AccessTools.Method(typeof(DynamicEventManager), nameof(DynamicEventManager.CreateDynamicEventArgs),
                new[] { typeof(DynamicEventConfig), typeof(bool), typeof(bool), typeof(bool) })
                ?? throw new MissingMethodException("DynamicEventManager.CreateDynamicEventArgs");
            harmony.Patch(original,
                prefix: new HarmonyMethod(typeof(PlaguePatches), nameof(SkipPlagueEvent)));
        }
        catch (Exception exception)
        {
            _log("could not hook " + nameof(DynamicEventManager) + "." + nameof(DynamicEventManager.CreateDynamicEventArgs) + ", the plague comes as in the game: " + exception.Message);
        }
    }

    // A declined creation hands back null and the game's method does not run; each stopped
    // event is logged once
    private static bool SkipPlagueEvent(DynamicEventConfig config, ref DynamicEventArgs __result)
    {
        try
        {
            if (config is null)
            {
                return true;
            }

            var id = config._EventId_k__BackingField;
            if (!_block.BlocksEvent(id, IsPlagueUnderway))
            {
                return true;
            }

            __result = null!;
            if (LoggedEvents.Of(id))
            {
                _log("stopped plague event " + id + " (logged once per event)");
            }

            return false;
        }
        catch (Exception exception)
        {
            LogOnce("event failure", "checking a plague event failed, it goes ahead as in the game (logged once): " + exception);
            return true;
        }
    }

    private static bool IsPlagueUnderway()
    {
        var tags = GameSingleton.Existing<BattleLogicWorld>()?._TagManager;
        return tags is null || tags.HasTag(PlagueTag); // no tags to read: let the events be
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
