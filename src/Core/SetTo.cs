/*
 * Replaces a table value with a fixed one.
 */
namespace GameRules.Core;

/// <summary>The value, whatever the game's own is; whole counts arrive as floats.</summary>
public sealed record SetTo(string Key, float Value) : TableChange(Key)
{
    public override float Apply(float gameValue) => Value;
}
