/*
 * Lists the table keys to look at: every key some group changes, then every key the keeper still
 * holds that no group changes any more, so such a key is given back its game value once.
 */
using System.Collections.Generic;
using System.Linq;

namespace GameRules.Core;

public sealed class TableKeys
{
    private readonly TableChanges _changes;
    private readonly TableKeeper _keeper;

    public TableKeys(TableChanges changes, TableKeeper keeper)
    {
        _changes = changes;
        _keeper = keeper;
    }

    public IReadOnlyList<string> Keys
    {
        get
        {
            List<string> changed = _changes.All.Select(change => change.Key).Distinct().ToList();
            return changed.Concat(_keeper.HeldKeys.Except(changed)).ToList();
        }
    }

    /// <summary>The change for each key; where two changes name one key, the later one.</summary>
    public IReadOnlyDictionary<string, TableChange> ByKey
    {
        get
        {
            Dictionary<string, TableChange> byKey = new();
            foreach (TableChange change in _changes.All) byKey[change.Key] = change;
            return byKey;
        }
    }
}
