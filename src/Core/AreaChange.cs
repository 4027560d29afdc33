/*
 * Pairs the tags to add with the tags to remove; IsEmpty is true when both lists are empty.
 */
using System.Collections.Generic;

namespace GameRules.Core;

/// <summary>Tags to add and tags to remove so a role's areas are in the expected state.</summary>
public sealed record AreaChange(IReadOnlyList<string> Add, IReadOnlyList<string> Remove)
{
    public bool IsEmpty => Add.Count == 0 && Remove.Count == 0;
}
