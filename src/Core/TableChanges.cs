/*
 * Keeps the latest table changes of each group, so one reader sees the changes of every group. A
 * group's changes are read once, when set, and a later Set of that group replaces them.
 */
using System.Collections.Generic;
using System.Linq;

namespace GameRules.Core;

/// <summary>The table changes of all the rule groups, by group.</summary>
public sealed class TableChanges
{
    private readonly Dictionary<string, IReadOnlyList<TableChange>> _byGroup = new();

    /// <summary>Every group's changes, in the order the groups were first set.</summary>
    public IReadOnlyList<TableChange> All { get; private set; } = Array.Empty<TableChange>();

    public void Set(string group, IEnumerable<TableChange> changes)
    {
        // The sequence is lazy, so it is read here, once, outside the lock.
        List<TableChange> read = changes.ToList();
        lock (_byGroup)
        {
            _byGroup[group] = read;
            All = _byGroup.Values.SelectMany(list => list).ToList();
        }
    }
}
