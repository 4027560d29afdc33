namespace GameRules.Core;

/// <summary>
/// A continue that just came up, identified by the pair of numbers every backup file carries.
/// </summary>
public readonly record struct LoadedGame(long World, long Config);
