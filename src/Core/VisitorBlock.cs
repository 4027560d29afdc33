/*
 * Decides, per event or text id, whether a visitor setting suppresses it. Each flag gates its own
 * fixed id set, and a flag that is off lets every id through.
 */
using System;
using System.Collections.Generic;

namespace GameRules.Core;

/// <summary>
/// One setting: which unwanted visitors are blocked.
/// </summary>
/// <param name="NoDoorSmasher">Block Door Smasher visitors.</param>
/// <param name="NoDebtCollector">Block Debt Collector visitors.</param>
public sealed record VisitorBlock(bool NoDoorSmasher, bool NoDebtCollector)
{
    /// <summary>All events of the Door Smasher visitor.</summary>
    private static readonly HashSet<int> DoorSmasherEvents = new() { 20225, 20226, 20227, 20228 };

    private static readonly HashSet<int> DebtCollectorEvents = new()
    {
        20210, 20211, 20212, 20213, 20214, 20215, 20216, 20217, 20218, 20219,
        20220, 20221, 20223, 20224, 20233, 20234, 20235, 20236, 20237, 20238,
        20239, 20240, 20241, 20242, 20243
    };

    private static readonly HashSet<int> DebtCollectorTexts = new() { 20222, 20223, 20224 };

    /// <summary>The game's rule: everyone shows up when they roll.</summary>
    public static VisitorBlock Game { get; } = new(false, false);

    /// <summary>
    /// Lets callers skip the id lookups entirely when neither flag is set, as in Game.
    /// </summary>
    public bool BlocksAny => NoDoorSmasher || NoDebtCollector;

    public bool BlocksEvent(int eventId) =>
        (NoDoorSmasher && DoorSmasherEvents.Contains(eventId)) ||
        (NoDebtCollector && DebtCollectorEvents.Contains(eventId));

    /// <summary>
    /// Texts are checked against their own set, separate from the event sets, so an id is judged by
    /// whichever method the caller uses; Door Smasher has no text block.
    /// </summary>
    public bool BlocksText(int textId) =>
        NoDebtCollector && DebtCollectorTexts.Contains(textId);
}
