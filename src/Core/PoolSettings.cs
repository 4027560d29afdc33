/*
 * Three flags naming the zone groups a HeatPool pools; Default pools none.
 */
namespace GameRules.Core;

/// <summary>The climate settings that own whole zones.</summary>
public sealed record PoolSettings(bool IndoorAndSunroom, bool Terrace, bool Basement)
{
    public static PoolSettings Default { get; } = new(false, false, false);
}
