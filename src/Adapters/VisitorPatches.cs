/*
 * Blocks chosen visitors and one kind of phone text by prefixing
 * DynamicEventManager.CreateDynamicEventArgs and PhoneSMSManager.DeliverSMS. Use stores the
 * VisitorBlock every time it runs and installs each prefix the first time a setting needs it. Both
 * prefixes ask _block on every call whether to stop the original. A blocked event produces a null
 * result instead of event arguments, a blocked text is not delivered, and any failure lets the
 * game's call go ahead.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using GameCore.HotUpdate.Battle.Logic;
using GameRules.Core;
using HarmonyLib;

namespace GameRules.Adapters
{
    internal static class VisitorPatches
    {
        private static bool _isEventHooked;
        private static bool _isTextHooked;
        private static VisitorBlock _block = VisitorBlock.Game;
        private static Action<string> _log = _ => { };
        // Per event id (and per text id): the visitor turns up again each week, so a turned-away
        // visit is logged once per event per session
        private static readonly HashSet<string> LoggedOnce = new();
        /// <summary>
        /// Event ids and text ids have separate trackers, so a number seen as both is logged once
        /// in each.
        /// </summary>
        private static readonly FirstTime LoggedEvents = new();
        private static readonly FirstTime LoggedTexts = new();

        // Hooks once per process and reads the chosen values on every call, so turning a blocking off
        // at the next load needs no unhooking; a visitor not blocked behaves exactly as in the game
        public static void Use(Harmony harmony, VisitorBlock block, Action<string> log)
        {
            _block = block;
            _log = log;
            // The event hook serves either visitor, while the text hook serves only the debt
            // collector; each flag is set before patching, so a failed hook is not tried again.
            if (block.BlocksAny && !_isEventHooked)
            {
                _isEventHooked = true;
                Hook(harmony, typeof(DynamicEventManager), nameof(DynamicEventManager.CreateDynamicEventArgs), [typeof(DynamicEventConfig), typeof(bool), typeof(bool), typeof(bool)], nameof(SkipBlockedEvent));
            }
            if (block.NoDebtCollector && !_isTextHooked)
            {
                _isTextHooked = true;
                Hook(harmony, typeof(PhoneSMSManager), nameof(PhoneSMSManager.DeliverSMS), [typeof(int), typeof(int)], nameof(SkipBlockedText));
            }
            log(Describe(block));
        }

        /// <summary>
        /// Picks one of four summaries from the two switches; the combined case is tested first so
        /// that a single-switch branch cannot claim it.
        /// </summary>
        private static string Describe(VisitorBlock block)
        {
            if (block.NoDoorSmasher && block.NoDebtCollector)
            {
                return "the door-smasher and the debt collector no longer visit, and the debt collector's warning text is no longer sent";
            }
            if (block.NoDoorSmasher)
            {
                return "the door-smasher no longer visits; the debt collector comes as in the game";
            }
            if (block.NoDebtCollector)
            {
                return "the debt collector no longer visits and its warning text is no longer sent; the door-smasher comes as in the game";
            }
            return "the door-smasher and the debt collector come as in the game";
        }

        // Any patch the game's own signatures don't match leaves those visitors visiting as in the game
        private static void Hook(Harmony harmony, Type type, string target, Type[] parameters, string prefix)
        {
            try
            {
                MethodInfo method = AccessTools.Method(type, target, parameters)
                    ?? throw new MissingMethodException($"{type.Name}.{target}");
                // The HarmonyMethod goes in the prefix position, the first patch argument of
                // Patch.
                harmony.Patch(method, new HarmonyMethod(typeof(VisitorPatches), prefix));
            }
            catch (Exception ex)
            {
                _log($"could not hook {type.Name}.{target}, those visitors still come: {ex.Message}");
            }
        }

        /// <summary>
        /// Harmony binds config by name to the original's parameter of that name, and __result to
        /// its return value; returning false skips CreateDynamicEventArgs, so its caller receives
        /// whatever __result holds.
        /// </summary>
        private static bool SkipBlockedEvent(DynamicEventConfig config, ref DynamicEventArgs __result)
        {
            try
            {
                // Without a config there is no id to test, so the game's method runs as usual.
                if (config == null)
                {
                    return true;
                }
                int id = config._EventId_k__BackingField;
                if (!_block.BlocksEvent(id))
                {
                    return true;
                }
                // The caller receives null in place of event arguments for a blocked event.
                __result = null;
                if (LoggedEvents.Of(id))
                {
                    _log($"turned away event {id} (logged once per event)");
                }
                return false;
            }
            catch (Exception ex)
            {
                LogOnce("event failure", $"checking an event failed, events go ahead as in the game (logged once): {ex}");
                return true;
            }
        }

        /// <summary>
        /// smsId is bound by name to the DeliverSMS parameter of that name; returning false means
        /// the text is never delivered.
        /// </summary>
        private static bool SkipBlockedText(int smsId)
        {
            try
            {
                if (!_block.BlocksText(smsId))
                {
                    return true;
                }
                if (LoggedTexts.Of(smsId))
                {
                    _log($"held back the debt collector's warning text {smsId}");
                }
                return false;
            }
            catch (Exception ex)
            {
                LogOnce("text failure", $"checking a phone text failed, texts arrive as in the game (logged once): {ex}");
                return true;
            }
        }

        // One failure message per problem: this patch runs on every dynamic event in the game, including
        // the common ones the mod never asked about, so a per-call read failure may not speak up each time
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
}
