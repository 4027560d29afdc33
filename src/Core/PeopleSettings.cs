/*
 * Turns the people-world settings into a lazy stream of table edits. TableChanges walks the
 * settings in a fixed order and pulls in NeighborChanges for the neighbor timings. Every
 * multiplier goes through Scale. A setting left at its game value produces nothing, so Game yields
 * an empty sequence. Integer settings become absolute SetTo writes for both people, and float
 * settings become ScaleBy factors on each listed key.
 */
namespace GameRules.Core;

/// <summary>The people-world rules the single-player keeps. The game's are
/// <see cref="GameRescueDeadline"/>, 1, <see cref="GameStruggleCount"/>.</summary>
/// <param name="NeverDie">People never time out. One flag for both.</param>
/// <param name="RescueDeadline">Game: 21 days.</param>
/// <param name="TrustLoss">Each cause's loss — hunger, ignored help, the daily cap. Game: 1.</param>
/// <param name="MishapChance">Each stranger mishap's chance. Game: 1.</param>
/// <param name="MishapsOff">Stranger mishaps the single-player never rolls. Game: none.</param>
/// <param name="CommissionChance">How often a stranger brings a compliment. Game: 1.</param>
/// <param name="AidPlatformChance">How often stricken cats and dogs appear. Game: 1.</param>
/// <param name="ThoughtFrequency">1.0 is game. Thinking and random talk follow together.</param>
/// <param name="MoraleGains">How much they're pleased (Music song, Plant harvest). Game: 1.</param>
/// <param name="VaseMoraleCap">Game: 1.</param>
/// <param name="FullCraftingXp">Game: false.</param>
/// <param name="PickupReach">Game: 1.</param>
/// <param name="DeclineTime">How long a neighbor waits before going home. Game: 1.</param>
/// <param name="BasketReturnTime">How long a basket stays out. Game: 1.</param>
/// <param name="CrisisChance">How often neighbors get in trouble and need help. Game: 1.</param>
/// <param name="DislikePenalty">Game: 1.</param>
/// <param name="StruggleCount">Game: 3.</param>
/// <param name="ReturnGifts">How many basket visits buy the promised gift. Game: 1.</param>
public sealed record PeopleSettings(
    bool NeverDie,
    int RescueDeadline,
    float TrustLoss,
    float MishapChance,
    IReadOnlyCollection<Mishap> MishapsOff,
    float CommissionChance,
    float AidPlatformChance,
    float ThoughtFrequency,
    float MoraleGains,
    float VaseMoraleCap,
    bool FullCraftingXp,
    float PickupReach,
    float DeclineTime,
    float BasketReturnTime,
    float CrisisChance,
    int DislikePenalty,
    int StruggleCount,
    float ReturnGifts)
{
    /// <summary>The game's rescue deadline — 21 days. Both neighbors share it.</summary>
    public const int GameRescueDeadline = 21;
    /// <summary>
    /// NeighborChanges compares DislikePenalty with this, and an equal value writes no
    /// dislike-penalty key.
    /// </summary>
    public const int GameDislikePenalty = 1;
    /// <summary>
    /// A StruggleCount equal to this writes no struggle key.
    /// </summary>
    public const int GameStruggleCount  = 3;

    /// <summary>Nothing changed. Everything the single-player does, it keeps.</summary>
    public static PeopleSettings Game { get; } = new(
        NeverDie: false, RescueDeadline: GameRescueDeadline,
        TrustLoss: 1f, MishapChance: 1f, Array.Empty<Mishap>(),
        CommissionChance: 1f, AidPlatformChance: 1f, ThoughtFrequency: 1f,
        MoraleGains: 1f, VaseMoraleCap: 1f, FullCraftingXp: false,
        PickupReach: 1f,
        DeclineTime: 1f, BasketReturnTime: 1f, CrisisChance: 1f,
        DislikePenalty: GameDislikePenalty, StruggleCount: GameStruggleCount,
        ReturnGifts: 1f);

    /// <summary>
    /// Nothing is built until the sequence is enumerated, and each enumeration rebuilds the changes
    /// from the record's values. The order is deadline, trust, mishaps, commissions, aid platforms,
    /// thoughts, morale, vase cap, pickup reach, neighbor timings, then crafting XP.
    /// </summary>
    public IEnumerable<TableChange> TableChanges()
    {
        // One setting per person, both of them. Settings that equal the game write nothing.
        if (RescueDeadline != GameRescueDeadline)
        {
            // This is an absolute write, not a scale, so RescueDeadline 30 sets both keys to 30
            // whatever they held.
            yield return new SetTo("Neighbor_DeathDayBase", RescueDeadline);
            yield return new SetTo("Companion_DeathDayBase", RescueDeadline);
        }

        // The three trust keys share one factor, so TrustLoss 0.5 halves each of them, and 1
        // leaves them untouched.
        foreach (var change in Scale(TrustLoss, "Trust_HungerLoss", "Trust_IgnoreLoss", "Trust_DailyLossCap")) yield return change;
        // Each listed mishap gets its weight set to zero, with the key built from the value's
        // string form. An empty collection, as in Game, writes nothing.
        foreach (var mishap in MishapsOff) yield return new SetTo("Stranger_MishapW_" + mishap, 0f);
        foreach (var change in Scale(CommissionChance, "Commission_DailyChance")) yield return change;
        foreach (var change in Scale(AidPlatformChance, "AidPlatform_DailyChance")) yield return change;

        // Thought CDs are seconds between thoughts; shortening them is raising frequency.
        foreach (var change in Scale(1f / ThoughtFrequency, "ThinkCD", "ThinkIdleTime", "GuideRandomTalk")) yield return change;

        // Both morale rewards move together under the one MoraleGains factor.
        foreach (var change in Scale(MoraleGains, "Music_TrackFinish_Morale", "Plant_Harvest_Perfect_Morale")) yield return change;
        foreach (var change in Scale(VaseMoraleCap, "Vase_MoraleCap")) yield return change;
        foreach (var change in Scale(PickupReach, "PickupRange")) yield return change;
        // The neighbor timing, gift, dislike and struggle settings come last, after the shared
        // scales.
        foreach (var change in NeighborChanges()) yield return change;
        // Only true writes anything, setting each of the four tiers' reduction parameter to 1.
        // False leaves the game's values in place.
        if (FullCraftingXp)
            foreach (var tier in new[] { "01", "02", "03", "04" }) yield return new SetTo("crafting_exp_reduction_params_" + tier, 1f);
    }

    /// <summary>How long each person stays — one setting, both of them.</summary>
    private IEnumerable<TableChange> NeighborChanges()
    {
        // Both people's tier-drop hours take the same factor, so DeclineTime 2 doubles the wait
        // for each.
        foreach (var change in Scale(DeclineTime, "Neighbor_TierDropHours", "Companion_TierDropHours")) yield return change;

        // How long a packed basket keeps them away.
        foreach (var change in Scale(BasketReturnTime,
            "Neighbor_ReturnDelayHourMin", "Neighbor_ReturnDelayHourMax",
            "Neighbor_WeakReturnDelayHour", "Neighbor_DyingReturnDelayHour",
            "Companion_WeakReturnDelayHour", "Companion_DyingReturnDelayHour"))
            yield return change;

        // Only the neighbor's crisis probability is scaled, and no companion key is touched.
        foreach (var change in Scale(CrisisChance, "Neighbor_CrisisProb")) yield return change;

        // The value set is what it takes to fill one basket; reaching it buys one gift. Less is faster.
        foreach (var change in Scale(1f / ReturnGifts, "Neighbor_GiftValuePerReturn")) yield return change;

        // The dislike and struggle settings are whole values, so they are written with SetTo
        // rather than scaled.
        if (DislikePenalty != GameDislikePenalty)
        {
            yield return new SetTo("Neighbor_DislikeAffinityPenalty", DislikePenalty);
            yield return new SetTo("Companion_DislikeAffinityPenalty", DislikePenalty);
        }
        // StruggleCount 5 writes 5 to both keys, and 3 writes nothing.
        if (StruggleCount != GameStruggleCount)
        {
            yield return new SetTo("Neighbor_StruggleMaxCount", StruggleCount);
            yield return new SetTo("Companion_StruggleMaxCount", StruggleCount);
        }
    }

    /// <summary>Every key times the factor — input zero and those tables go to zero, input two and every
    /// thought lands twice as close together. Both say what the slider is for.</summary>
    private static IEnumerable<TableChange> Scale(float factor, params string[] keys)
    {
        // A factor of exactly 1 yields nothing, which keeps Game's sequence empty. Inverted
        // settings arrive already divided: ThoughtFrequency 2 comes in as 0.5 and ReturnGifts 4 as
        // 0.25, and both pass through.
        if (factor == 1f) yield break;
        // One ScaleBy is made per key, all with the same factor and in the order the keys were
        // given.
        foreach (var key in keys) yield return new ScaleBy(key, factor);
    }
}
