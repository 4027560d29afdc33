// The rules the game's hooked calls carry (jobs 3, 4, 5, 11, 12, 14, 15, 17 and 18), and the
// rules they rest on.
using GameCore.HotUpdate.Battle.Logic;
using GameRules.Core;
using GameRules.Example;

namespace GameRules.Tests;

/// <summary>
/// The class joins the "game" collection, so it shares the one GameFixture load with the other test
/// classes, and xUnit runs tests of one collection one at a time, so the settings each test changes
/// through With never overlap.
/// </summary>
[Collection("game")]
public sealed class PatchTests(GameFixture game)
{
    private Campaign Campaign => game.Campaign;

    [Fact]
    public void Mold_no_longer_spreads()
    {
        // The round count is read before the setting changes. With StopMoldSpread on, a round must
        // leave it unchanged. Once the setting is put back, the same call must add exactly one,
        // which shows the live setting is undone as well as applied.
        var rounds = Campaign.Mold.Rounds;
        using (game.With("Mold", "StopMoldSpread", true))
        {
            Campaign.Mold.SpreadOneRound();
            Assert.Equal(rounds, Campaign.Mold.Rounds);
        }

        Campaign.Mold.SpreadOneRound();
        Assert.Equal(rounds + 1, Campaign.Mold.Rounds);
    }

    [Fact]
    public void Food_spoils_at_the_chosen_speed_held_to_its_range()
    {
        using (game.With("Spoilage", "SpoilageSpeed", 2f))
        {
            // Area 2's own scale is 1.2, the value expected once the setting is put back, so speed
            // 2 gives 1.2 × 2 = 2.4.
            Assert.Equal(2.4f, EnvAreaHelper.GetFoodDecayScale(2));
        }

        using (game.With("Spoilage", "SpoilageSpeed", 9f))
        {
            // 9 lies outside the 0.1 to 5 range the config declares, so the entry itself holds 5.
            // Area 1, whose own scale is 1 by this result, then spoils at 5.
            Assert.Equal(5f, game.Entry<float>("Spoilage", "SpoilageSpeed").Value);
            Assert.Equal(5f, EnvAreaHelper.GetFoodDecayScale(1));
        }

        Assert.Equal(1.2f, EnvAreaHelper.GetFoodDecayScale(2));
    }

    [Fact]
    public void The_door_smasher_and_the_debt_collector_are_turned_away()
    {
        // The nested using blocks dispose in reverse order, so both visitor settings are back to
        // their earlier values before the last check.
        using (game.With("Visitors", "NoDoorSmasher", true))
        using (game.With("Visitors", "NoDebtCollector", true))
        {
            Assert.Null(GameHost.CreateEvent(20226));
            Assert.Null(GameHost.CreateEvent(20233));
            // Events 20226 and 20233 must come back null while 10002 is still created. So the
            // block goes by event id and does not stop all events. Likewise, SMS 20223 is dropped
            // while 20300 still arrives last.
            Assert.NotNull(GameHost.CreateEvent(10002));
            Campaign.Phone.DeliverSMS(20223, 0);
            Campaign.Phone.DeliverSMS(20300, 0);
            Assert.Equal([20300], Campaign.Phone.Delivered.TakeLast(1));
            Assert.DoesNotContain(20223, Campaign.Phone.Delivered);
        }

        // With both settings put back, 20226 is created again.
        Assert.NotNull(GameHost.CreateEvent(20226));
    }

    [Fact]
    public void Without_food_fatigue_meals_are_not_counted_and_Appetite_Loss_clears()
    {
        // The component is built apart from the campaign and starts with one record (4), so
        // clearing it can be checked without touching the game's own state.
        var appetite = new PoorAppetiteComponent();
        appetite._PoorAppetiteList_k__BackingField.Add(4);
        using (game.With("Food", "NoFoodFatigue", true))
        {
            // With NoFoodFatigue on, meal 9 must stay out of the history. CleanExpiredRecords must
            // also empty the list, even of a record it held before, and HasAppetiteLoss must turn
            // false.
            Campaign.Appetite.AddHistory(9);
            appetite.CleanExpiredRecords();
            Assert.DoesNotContain(9, Campaign.Appetite._History_k__BackingField);
            Assert.Empty(appetite._PoorAppetiteList_k__BackingField);
            Assert.False(appetite.HasAppetiteLoss);
        }

        // The count runs over the whole run's console, so the clearing message must appear only
        // once however often clearing happens.
        Assert.Equal(1, GameFixture.Count(game.BepInExLog, "cleared the Appetite Loss the character already had (logged once)"));
    }

    [Fact]
    public void No_plague_blocks_its_events_and_the_end_only_when_none_is_underway()
    {
        // The tag manager belongs to the shared world, so a tag added here is seen by every later
        // test until removed.
        var tags = BattleLogicWorld.Instance._TagManager;
        using (game.With("Sickness", "NoPlague", true))
        {
            // All four plague events are refused while no plague is underway. Adding
            // CRISIS_PLAGUE_ACTIVE lets 52601 through again.
            Assert.Null(GameHost.CreateEvent(52600));
            Assert.Null(GameHost.CreateEvent(52603));
            Assert.Null(GameHost.CreateEvent(52602));
            Assert.Null(GameHost.CreateEvent(52601));
            tags.AddTags(["CRISIS_PLAGUE_ACTIVE"]);
            Assert.NotNull(GameHost.CreateEvent(52601));
            // The tag is removed inside the block so later tests see no plague underway.
            tags.RemoveTags(["CRISIS_PLAGUE_ACTIVE"]);
        }

        using (game.With("Sickness", "NoPlagueWorsening", true))
        {
            // NoPlagueWorsening refuses 62602 alone; 62600 is still created.
            Assert.Null(GameHost.CreateEvent(62602));
            Assert.NotNull(GameHost.CreateEvent(62600));
        }
    }

    [Fact]
    public void Storms_leak_no_more_and_the_cold_is_scaled_and_resisted()
    {
        using (game.With("House", "NoStormLeaks", true))
        using (game.With("Cold", "ColdWaveStrength", 0.5f))
        using (game.With("Cold", "ColdResistBonus", 2))
        {
            Assert.Null(GameHost.CreateEvent(10010));
            Assert.Null(GameHost.CreateEvent(52700));
            // The game's cold value is 4 (checked after the put-back), so a cold wave strength of
            // 0.5 gives 4 × 0.5 = 2.
            Assert.Equal(2, Campaign.Weather.GetColdValue());
            // The resist bonus changes only the cold-resist talent ratio; the stamina ratio stays
            // at 1.
            Assert.Equal(17f, Campaign.Buffs.GetTalentEffectRatio("Buff/AE_PersonalColdResist"));
            Assert.Equal(1f, Campaign.Buffs.GetTalentEffectRatio("Buff/AE_Stamina"));
        }

        Assert.NotNull(GameHost.CreateEvent(10010));
        Assert.Equal(4, Campaign.Weather.GetColdValue());
    }

    [Fact]
    public void Stray_zombie_leaders_and_loot_follow_the_settings()
    {
        using (game.With("Zombies", "StrayZombieLeaderChance", 2f))
        using (game.With("Zombies", "StrayZombieLoot", 2f))
        {
            // The game's curve is "1:0,15:0.3", restored below, and a factor of 2 doubles each
            // chance: 0.3 × 2 = 0.6.
            Assert.Equal("1:0,15:0.6", StrayZombieSettings.GetString("StrayZombieLeaderChanceCurve"));
            var drops = Campaign.StrayZombies.Drops;
            // A loot factor of 2 makes one kill spawn two drops.
            Campaign.StrayZombies.SpawnKillLoot();
            Assert.Equal(drops + 2, Campaign.StrayZombies.Drops);

            // A curve that cannot be parsed is handed back unchanged on each read. The failure is
            // logged only once across both reads.
            StrayZombieSettings.Values["StrayZombieLeaderChanceCurve"] = "1:0;15";
            Assert.Equal("1:0;15", StrayZombieSettings.GetString("StrayZombieLeaderChanceCurve"));
            Assert.Equal("1:0;15", StrayZombieSettings.GetString("StrayZombieLeaderChanceCurve"));
            // The game's curve is put back so no later read meets the broken one.
            StrayZombieSettings.Values["StrayZombieLeaderChanceCurve"] = "1:0,15:0.3";
            Assert.Equal(1, GameFixture.Count(game.BepInExLog, "scaling the stray zombie leader chance failed"));
        }
    }

    [Fact]
    public void The_leader_chance_is_held_at_1_and_loot_rolls_its_fraction()
    {
        // Each chance is multiplied and held at 1: 0.25 × 3 = 0.75, and 0.5 × 3 = 1.5 becomes 1. A
        // chance that is not a number passes through at factor 1. A point with three parts throws
        // FormatException.
        Assert.Equal("1:0.75,20:1", StrayZombieOdds.LeaderCurve("1:0.25,20:0.5", 3f));
        Assert.Equal("1:x", StrayZombieOdds.LeaderCurve("1:x", 1f));
        Assert.Throws<FormatException>(() => StrayZombieOdds.LeaderCurve("1:0.2:3", 2f));
        // Loot rolls are the whole part plus one more when the roll is below the fraction. For 0.5
        // with roll 0.7 that gives 0. With roll 0.2 it gives 1. For 1.5 with roll 0.4 it gives 1 +
        // 1 = 2.
        Assert.Equal(0, StrayZombieOdds.LootRolls(0.5f, 0.7));
        Assert.Equal(1, StrayZombieOdds.LootRolls(0.5f, 0.2));
        Assert.Equal(2, StrayZombieOdds.LootRolls(1.5f, 0.4));
    }

    [Fact]
    public void The_neighbour_and_the_companion_never_die()
    {
        using (game.With("Companions", "NeverDie", true))
        {
            // With NeverDie on, the survival tick reports false for both, and neither is dead.
            Assert.False(Campaign.Neighbour.CheckSurvivalTick());
            Assert.False(Campaign.Companion.CheckSurvivalTick());
            Assert.False(Campaign.Neighbour.IsDead || Campaign.Companion.IsDead);
        }

        // With the setting off, a fresh manager past its deadline reports true. That shows the
        // false above comes from the setting.
        Assert.True(new NeighborRescueManager { IsPastDeadline = true }.CheckSurvivalTick());
    }

    [Fact]
    public void A_stranger_mishap_is_scaled_or_skipped()
    {
        // Rolls keeps pointing at the live list, so later entries show up through it.
        var rolls = Campaign.Strangers.Rolls;
        using (game.With("Strangers", "MishapChance", 0.5f))
        {
            Campaign.Strangers.StepMishap(0.8f);
            // A chance of 0.8 scaled by 0.5 is rolled as 0.4.
            Assert.Equal(0.4f, rolls[^1]);
        }

        using (game.With("Strangers", "MishapChance", 0f))
        {
            var count = rolls.Count;
            Campaign.Strangers.StepMishap(0.8f);
            // A scale of 0 skips the roll entirely: no entry is added.
            Assert.Equal(count, rolls.Count);
        }
    }
}
