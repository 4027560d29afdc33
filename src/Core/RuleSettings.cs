/*
 * The restart, mold and spoilage settings as one snapshot.
 */
namespace GameRules.Core;

/// <param name="NoRestartLimit">Restarts never run out.</param>
/// <param name="StopMoldSpread">Mold no longer spreads to the food next to it.</param>
/// <param name="SpoilageSpeed">How fast food spoils, times the game's speed.</param>
public sealed record RuleSettings(bool NoRestartLimit, bool StopMoldSpread, float SpoilageSpeed)
{
    /// <summary>The game as it ships.</summary>
    public static RuleSettings Game { get; } = new(false, false, 1f);

    /// <summary>Exactly 1 is the game's speed; anything else changes it.</summary>
    public bool ChangesSpoilage => SpoilageSpeed != 1f;
}
