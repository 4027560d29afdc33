/*
 * Combines a mishap setting with the game's multiplier and decides when the roll is skipped.
 */
namespace GameRules.Core;

/// <summary>
/// How a mishap setting combines with the game's own value, kept out of the injected method
/// body so it can be tested.
/// </summary>
public static class MishapOdds
{
    /// <summary>
    /// The multiplier the game ends up applying once this setting is folded in.
    /// A base that is not positive counts as 1.
    /// </summary>
    public static float Multiplier(float gameMultiplier, float setting)
    {
        // Example: a game multiplier of 0 with setting 0.5 gives 1 × 0.5 = 0.5, and a game
        // multiplier of 2 with setting 0.5 gives 1.
        return (gameMultiplier <= 0f ? 1f : gameMultiplier) * setting;
    }

    /// <summary>
    /// Whether asking for no mishaps should go further than the odds above can say.
    ///
    /// So nothing multiplies the roll at all; it is skipped outright.
    /// </summary>
    public static bool SkipsRoll(float setting) => setting <= 0f;
}
