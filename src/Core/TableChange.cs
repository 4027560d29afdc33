/*
 * A change to one row of the game's global tables, named by its key. Apply gives the value the row
 * should hold, worked out from the game's own value.
 */
namespace GameRules.Core;

/// <summary>One table row the rules change, and how.</summary>
public abstract record TableChange(string Key)
{
    /// <summary>The value the row should hold, given the game's own value.</summary>
    public abstract float Apply(float gameValue);
}
