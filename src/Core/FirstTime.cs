/*
 * Keeps ids in a set that only grows, and HashSet.Add returns true only on an id's first add, so
 * each id answers true exactly once. The lock lets several threads share one instance.
 */
namespace GameRules.Core;

using System.Collections.Generic;

/// <summary>Which things were seen for the first time; remembered for the session only.</summary>
/// <example>
/// <code>
/// var first = new FirstTime();
/// first.Of(7);     // true: the first time for 7
/// first.Of(7);     // false: not the first one any more
/// </code>
/// </example>
public sealed class FirstTime
{
    private readonly HashSet<int> _seen = new();

    /// <summary>Whether this is the first time for this thing; marks it as seen, so later calls are false.</summary>
    public bool Of(int id)
    {
        lock (_seen)
        {
            return _seen.Add(id);
        }
    }
}
