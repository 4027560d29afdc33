/*
 * Gives the add-on a per-frame driver inside Unity. Other parts add an Action<float> to the static
 * Checks list and set the static Log writer. Update calls the checks in rotation and passes a
 * clock built from Stopwatch timestamps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace GameRules.Adapters
{
    // One Unity Update per frame drives the registered checks, one check per frame in turn; each check
    // keeps its own timer, and an exception is reported once per distinct failure rather than on every frame
    public sealed class RulesTicker(IntPtr pointer) : MonoBehaviour(pointer)
    {
        private const int MaxReportedFailures = 20;

        // Every check receives the ticker's clock (seconds since the ticker started)
        internal static readonly List<Action<float>> Checks = [];
        internal static Action<string> Log = _ => { };
        private static readonly HashSet<string> ReportedFailures = [];
        private static readonly long Start = Stopwatch.GetTimestamp();

        private int _nextCheck;

        private void Update()
        {
            if (Checks.Count == 0)
            {
                return;
            }
            // The index moves before the call, so with three checks the order is 1, 2, 0, 1; the
            // modulo keeps it in range if the list changes size.
            _nextCheck = (_nextCheck + 1) % Checks.Count;
            try
            {
                // Elapsed ticks divided by Stopwatch.Frequency, computed in double and then
                // narrowed to float, give the seconds since Start.
                Checks[_nextCheck].Invoke((float)((double)(Stopwatch.GetTimestamp() - Start) / Stopwatch.Frequency));
            }
            catch (Exception ex)
            {
                ReportFailure(ex);
            }
        }

        private static void ReportFailure(Exception ex)
        {
            // Failures are keyed by type and message; once there are 20 distinct keys, nothing
            // more is added or logged.
            if (ReportedFailures.Count >= MaxReportedFailures || !ReportedFailures.Add($"{ex.GetType().FullName}: {ex.Message}"))
            {
                return;
            }
            Log($"update failed (each distinct failure reported once): {ex}");
            if (ReportedFailures.Count == MaxReportedFailures)
            {
                // Logged once, by the failure that brings the set up to the cap.
                Log($"{MaxReportedFailures} distinct update failures reported; further ones are not logged");
            }
        }
    }
}
