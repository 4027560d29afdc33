/*
 * Remembers the answers of a tag lookup for one tick, so each tag is asked of the game once.
 */
using System.Collections.Generic;

namespace GameRules.Core;

public sealed class TagMemo
{
    private readonly Dictionary<string, bool> _answers = new();
    private Func<string, bool>? _lookup;

    /// <summary>The lookup for this tick, or null after it; earlier answers are forgotten.</summary>
    public void Use(Func<string, bool>? lookup)
    {
        _lookup = lookup;
        _answers.Clear();
    }

    public bool HasTag(string tag)
    {
        if (!_answers.TryGetValue(tag, out bool has))
        {
            _answers[tag] = has = _lookup!(tag);
        }

        return has;
    }

    /// <summary>Drops the remembered answers, before the tags change.</summary>
    public void Forget() => _answers.Clear();
}
