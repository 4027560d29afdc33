/*
 * Remembers each table key's own game value and whether the rules hold it, and gives the value to
 * write. The game's value is taken the first time a key is seen, and again when its row is another
 * one (the game loaded its table again); a change is always applied to that value, never to a
 * value written earlier, so values don't compound from tick to tick.
 */
using System.Collections.Generic;
using System.Linq;

namespace GameRules.Core;

public sealed class TableKeeper
{
    private readonly Dictionary<string, Row> _rows = new();

    /// <summary>True when no key is held.</summary>
    public bool IsEmpty => !_rows.Values.Any(row => row.IsHeld);

    /// <summary>The keys whose rows hold a value the rules wrote.</summary>
    public IEnumerable<string> HeldKeys => _rows.Where(pair => pair.Value.IsHeld).Select(pair => pair.Key).ToList();

    /// <summary>The game's own value of a key already seen.</summary>
    public float GameValue(string key) => _rows[key].GameValue;

    /// <summary>
    /// The value to write, or null when there is nothing to do. With a change, the change applied to
    /// the game's value, every time; with none, a held key gets the game's value back once and is
    /// held no more.
    /// </summary>
    public float? Target(string key, long pointer, float current, TableChange? change)
    {
        if (!_rows.TryGetValue(key, out Row row) || row.Pointer != pointer)
        {
            row = new Row(pointer, current, row.IsHeld);
        }

        _rows[key] = row with { IsHeld = change is not null };
        if (change is not null)
        {
            return change.Apply(row.GameValue);
        }

        return row.IsHeld ? row.GameValue : null;
    }

    private readonly record struct Row(long Pointer, float GameValue, bool IsHeld);
}
