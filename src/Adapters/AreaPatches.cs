/*
 * Hooks the game's creation of dynamic event arguments, so an event that opens an area is not
 * created once OpenAreas, reading the live run's tags, says that area is open. Apply must run
 * first to set the log, and until then messages go nowhere. A failure in hooking or in checking
 * leaves the game's own behaviour in place.
 */
using GameCore.HotUpdate.Battle.Logic;
using GameRules.Core;
using HarmonyLib;

namespace GameRules.Adapters;

internal static class AreaPatches
{
    private static Action<string> _log = _ => { };
    private static readonly HashSet<string> LoggedOnce = new HashSet<string>();
    private static readonly FirstTime LoggedEvents = new FirstTime();

    public static void Apply(Harmony harmony, Action<string> log)
    {
        _log = log;
        Hook(harmony, typeof(DynamicEventManager), nameof(DynamicEventManager.CreateDynamicEventArgs),
            new[] { typeof(DynamicEventConfig), typeof(bool), typeof(bool), typeof(bool) },
            prefix: new HarmonyMethod(typeof(AreaPatches), nameof(SkipOpeningEvent)),
            postfix: null,
            what: "the events that open an area are skipped once it is open");
    }

    private static void Hook(Harmony harmony, Type type, string target, Type[] parameters,
        HarmonyMethod prefix, HarmonyMethod postfix, string what)
    {
        try
        {
            // A missing method is turned into an exception, so the same catch logs it as logs a
            // failed patch.
            var method = AccessTools.Method(type, target, parameters)
                ?? throw new MissingMethodException(type.Name + "." + target);
            harmony.Patch(method, prefix: prefix, postfix: postfix);
            _log(what);
        }
        catch (Exception e)
        {
            _log("could not hook " + type.Name + "." + target + ", that part of opening areas is off: " + e.Message);
        }
    }

    private static bool SkipOpeningEvent(DynamicEventConfig config, ref DynamicEventArgs __result)
    {
        try
        {
            if (config is null)
            {
                return true;
            }
            var eventId = config._EventId_k__BackingField;
            // Events that OpenAreas does not mark as opening an area go ahead without touching the
            // world. With no world or no tag manager, the event also goes ahead.
            if (OpenAreas.OpensArea(eventId) && RunTags() is { } tags
                && OpenAreas.SkipsEvent(eventId, tags.HasTag))
            {
                __result = null;
                if (LoggedEvents.Of(eventId))
                {
                    _log("skipped event " + eventId + ", its area is already open (logged once per event)");
                }
                // False skips the original method, so its caller gets the null set above.
                return false;
            }
            return true;
        }
        catch (Exception e)
        {
            LogOnce("event failure", "checking an area event failed, events go ahead as in the game (logged once): " + e);
            return true;
        }
    }

    private static TagManager RunTags()
        => GameSingleton.Existing<BattleLogicWorld>()?._TagManager;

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
