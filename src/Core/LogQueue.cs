/*
 * Gathers timestamped log lines from any thread and writes them through an injected append action,
 * run by an injected scheduler. Add enqueues the entry and, if it wins the _isDraining flag,
 * schedules Drain; other callers only enqueue. Drain formats everything waiting into one block and
 * hands it to append. It then clears the builder, releases the flag, and loops if new entries
 * arrived and it can reclaim the flag, so only one Drain runs at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;

namespace GameRules.Core;

/// <summary>
/// Writes lines to a log without ever holding up a game tick, and without letting the
/// writing order drift away from the order the lines were queued in.
///
/// This keeps its own queue and hands the writer everything waiting as one call, so lines
/// reach the writer in the order they were queued and everything queued while it was busy
/// goes out as a single write.
///
/// The two dependencies are injected rather than referenced, so the writer and the
/// scheduler can be swapped out in tests.
/// </summary>
public sealed class LogQueue
{
    /// <summary>
    /// The time is taken at Add, so each line shows when it was queued rather than when it was
    /// written.
    /// </summary>
    private readonly ConcurrentQueue<(DateTime Time, string Message)> _waiting = new();
    private readonly StringBuilder _text = new();
    private readonly Action<string> _append;   // hand one block of text to the writer
    private readonly Action<Action> _schedule; // run a piece of work on the writer's terms
    private readonly Action _drain;            // reused every queue, so marking it allocates nothing
    /// <summary>
    /// 0 means no pass is claimed and 1 means one is scheduled or running; _text is only touched
    /// while it is 1.
    /// </summary>
    private int _isDraining;

    public LogQueue(Action<string> append, Action<Action> schedule)
    {
        _append = append;
        _schedule = schedule;
        _drain = Drain;
    }

    public void Add(DateTime time, string message)
    {
        _waiting.Enqueue((time, message));

        // Only one scheduled pass at a time. Whoever wins the claim pays for the
        // scheduling call; everyone else just joins the pile that pass will pick up.
        if (Interlocked.CompareExchange(ref _isDraining, 1, 0) != 0)
        {
            return;
        }

        try
        {
            // If scheduling throws, the entry stays queued, and the next Add that claims the flag
            // schedules a pass that picks it up.
            _schedule(_drain);
        }
        catch (Exception)
        {
            // No way to schedule (called too early, say) — release the claim rather than
            // leaving the queue wedged forever.
            Volatile.Write(ref _isDraining, 0);
        }
    }

    private void Drain()
    {
        while (true)
        {
            while (_waiting.TryDequeue(out (DateTime Time, string Message) entry))
            {
                // Each line becomes the timestamp to the millisecond, a space, the message and a
                // newline.
                _text.Append(entry.Time.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                     .Append(' ').Append(entry.Message).Append(Environment.NewLine);
            }

            try
            {
                if (_text.Length > 0)
                {
                    _append(_text.ToString());
                }
            }
            catch (Exception)
            {
                // A broken log line must never take the game down with it; it's already gone.
            }

            // Clearing even after a failed append drops that block instead of resending it with
            // the next pass.
            _text.Clear();
            Volatile.Write(ref _isDraining, 0);

            // A producer may have queued between the last empty read of the queue and the
            // release just above — if it saw the claim still held it won't have scheduled a
            // pass of its own, so this pass has to keep its word for it.
            if (_waiting.IsEmpty || Interlocked.CompareExchange(ref _isDraining, 1, 0) != 0)
            {
                break;
            }
        }
    }
}
