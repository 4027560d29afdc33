/*
 * Polls a readiness check on each Tick and runs the job the first time it passes, never again.
 */
using System;
using System.Runtime.InteropServices;

namespace GameRules.Core;

/// <summary>
/// Runs a job once, the first time a readiness condition turns true.
/// </summary>
public sealed class OnceReady
{
    private readonly Func<bool> _isReady;
    private readonly Action _job;
    private bool _hasRun;

    public OnceReady(Func<bool> isReady, Action job)
    {
        _isReady = isReady;
        _job = job;
    }

    // The parameter keeps the signature of an update callback.
    public void Tick(float _)
    {
        if (_hasRun || !_isReady())
        {
            return;
        }

        // The flag is set before the job runs, so a job that throws is not retried.
        _hasRun = true;
        _job();
    }
}
