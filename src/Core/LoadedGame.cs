namespace GameRules.Core;

/// <summary>
/// The game in play, identified by the pointers of its world and of its zone table.
/// </summary>
public readonly record struct LoadedGame(long World, long Config);
