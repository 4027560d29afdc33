/*
 * Scales a table value by a factor.
 */
namespace GameRules.Core;

/// <summary>The game's value times the factor: 0.5 halves it, 2 doubles it.</summary>
public sealed record ScaleBy(string Key, float Factor) : TableChange(Key)
{
    public override float Apply(float gameValue) => gameValue * Factor;
}
