/*
 * Decides per event id whether a plague event is skipped, from two flags and four fixed id sets.
 * BlocksAny tells whether either flag is set at all.
 */
namespace GameRules.Core;

/// <summary>The plague rules the single-player keeps. The game's blocks nothing.</summary>
/// <param name="NoPlague">No plague at all — not a start, not an outbreak, not a worsening.</param>
/// <param name="NoWorsening">The plague comes and stays at the level it arrived.</param>
public sealed record PlagueBlock(bool NoPlague, bool NoWorsening)
{
    // The plague's events, by id.
    private static readonly HashSet<int> StartEvents     = new() { 40600, 52600, 62600 };
    private static readonly HashSet<int> OutbreakEvents  = new() { 40603, 52603, 62603 };
    private static readonly HashSet<int> WorseningEvents = new() { 40602, 52602, 62602 };
    private static readonly HashSet<int> EndEvents       = new() { 40601, 52601, 62601 };

    /// <summary>Nothing changed. The start, the plague, and the worsening — all as the game shipped.</summary>
    public static PlagueBlock Game { get; } = new(NoPlague: false, NoWorsening: false);

    /// <summary>
    /// This is false for Game, and then BlocksEvent returns false for every id.
    /// </summary>
    public bool BlocksAny => NoPlague || NoWorsening;

    /// <summary>Should this event be skipped? Worsenings when either is set; the start and the outbreak when
    /// no plague at all; the end when no plague and none underway.</summary>
    public bool BlocksEvent(int eventId, Func<bool> isPlagueUnderway)
    {
        // Worsenings are checked first and are skipped under either flag.
        if (WorseningEvents.Contains(eventId)) return NoPlague || NoWorsening;
        if (StartEvents.Contains(eventId) || OutbreakEvents.Contains(eventId)) return NoPlague;
        // An end event is skipped only when NoPlague is set and no plague is underway. Because of
        // && short-circuiting, the callback runs only for an end id with NoPlague set. An id in
        // none of the sets returns false.
        return EndEvents.Contains(eventId) && NoPlague && !isPlagueUnderway();
    }
}
