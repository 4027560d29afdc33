/*
 * HOOKS THE GAME'S CREATION OF DYNAMIC EVENT ARGUMENTS, SO AN EVENT THAT OPENS AN AREA IS NOT
 * CREATED ONCE OpenAreas, READING THE LIVE RUN'S TAGS, SAYS THAT AREA IS OPEN. Apply MUST RUN
 * FIRST TO SET THE LOG, AND UNTIL THEN MESSAGES GO NOWHERE. A FAILURE IN HOOKING OR IN CHECKING
 * LEAVES THE GAME'S OWN BEHAVIOUR IN PLACE.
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
        Hook(harmony, typeof(DynamicEventManager), "CreateDynamicEventArgs",
            new[] { typeof(DynamicEventConfig), typeof(bool), typeof(bool), typeof(bool) },
            prefix: new HarmonyMethod(typeof(AreaPatches), nameof(SkipOpeningEvent)),
            postfix: null,
            what: "the events that open an area are skipped once it is open");
    }

    private static void Hook(Harmony harmony, System.Type type, string target, System.Type[] parameters,
        HarmonyMethod prefix, HarmonyMethod postfix, string what)
    {
        try
        {
            // A MISSING METHOD IS TURNED INTO AN EXCEPTION, SO THE SAME CATCH LOGS IT AS LOGS A
            // FAILED PATCH.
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
            // EVENTS THAT OpenAreas DOES NOT MARK AS OPENING AN AREA GO AHEAD WITHOUT TOUCHING THE
            // WORLD. WITH NO WORLD OR NO TAG MANAGER, THE EVENT ALSO GOES AHEAD.
            if (OpenAreas.OpensArea(eventId) && RunTags() is { } tags
                && OpenAreas.SkipsEvent(eventId, tags.HasTag))
            {
                __result = null;
                if (LoggedEvents.Of(eventId))
                {
                    _log("skipped event " + eventId + ", its area is already open (logged once per event)");
                }
                // FALSE SKIPS THE ORIGINAL METHOD, SO ITS CALLER GETS THE NULL SET ABOVE.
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
