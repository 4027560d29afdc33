// The game's table values (jobs 9, 10, 13 and 16) and the keeper's rules they rest on.
using GameCore.HotUpdate;
using GameRules.Adapters;
using GameRules.Core;

namespace GameRules.Tests;

[Collection("game")]
public sealed class TableTests(GameFixture game)
{
    /// <summary>
    /// Looks up a global setting row by key so tests can read the row fields beside the GameKey
    /// values.
    /// </summary>
    private static Config_GlobalSetting Row(string key) => ConfigManager.Instance._Config_GlobalSetting_Dict[key];

    [Fact]
    public void Food_and_health_values_are_held_in_the_global_settings()
    {
        // Each With is disposed at the end of its using, and the checks after the block show the
        // game's values coming back.
        using (game.With("Food", "RawFoodSickChance", 0.5f))
        using (game.With("Mold", "MoldSeedsDay1", 5))
        {
            // Lets frames run so the changed settings are applied before they are read.
            GameFixture.Frames(1.2);
            // The game's 0.4 scaled by the chosen 0.5 gives 0.2, and the row's second parameter
            // holds the same value.
            Assert.Equal(0.2f, GameKey._GlobalSetting_RawFoodDebuffRate);
            Assert.Equal(0.2f, Row("RawFoodDebuffRate")._Params2_k__BackingField);
            Assert.Equal(5, GameKey._GlobalSetting_FoodPollution_SeedCountDay1);
            // A set count is written to both row parameters, so 5 appears as an int and as a
            // float.
            Assert.Equal((5, 5f), (Row("FoodPollution_SeedCountDay1")._Params1_k__BackingField, Row("FoodPollution_SeedCountDay1")._Params2_k__BackingField));
        }

        // Once both changes are disposed, the game's own 0.4 and 3 are back.
        GameFixture.Frames(1.2);
        Assert.Equal(0.4f, GameKey._GlobalSetting_RawFoodDebuffRate);
        Assert.Equal(3, GameKey._GlobalSetting_FoodPollution_SeedCountDay1);
    }

    [Fact]
    public void The_cold_sicknesses_are_caught_at_the_chosen_chance()
    {
        // The effect row is fetched once and its field is read later, so the test sees the row
        // being changed in place.
        var windChill = ConfigManager.Instance._Config_Effect_Dict[200010011];
        using (game.With("Sickness", "WindChillChance", 0.5f))
        {
            GameFixture.Frames(0.3);
            // 0.4 times 0.5 gives 0.2, matching the log line.
            Assert.Equal(0.2f, windChill._FloatValue0_k__BackingField);
            Assert.Contains("the chance of catching Wind Chill in a cold wave is now 0.2 (the game's own is 0.4)", game.BepInExLog);
        }

        GameFixture.Frames(0.3);
        Assert.Equal(0.4f, windChill._FloatValue0_k__BackingField);
    }

    [Fact]
    public void House_and_zombie_values_are_held_in_the_global_settings()
    {
        using (game.With("Zombies", "NoStrayZombies", true))
        using (game.With("Waves", "WaveLoot", 2f))
        {
            GameFixture.Frames(1.2);
            // Turning on NoStrayZombies writes 0 to the stray-zombie flag.
            Assert.Equal(0, GameKey._GlobalSetting_StrayZombieEnabled);
            Assert.Equal(8, GameKey._GlobalSetting_TowerWaveLootCatMax);
            Assert.Equal(5, GameKey._GlobalSetting_TowerWaveLootCatPerKill);
        }
    }

    [Fact]
    public void People_and_morale_values_are_held_in_the_global_settings()
    {
        using (game.With("Companions", "RescueDeadline", 30))
        using (game.With("Thoughts", "ThoughtFrequency", 2f))
        using (game.With("Strangers", "NoFireMishap", true))
        {
            GameFixture.Frames(1.2);
            Assert.Equal(30, GameKey._GlobalSetting_Companion_DeathDayBase);
            Assert.Equal(60f, GameKey._GlobalSetting_ThinkCD);
            // NoFireMishap sets the fire mishap weight to 0.
            Assert.Equal(0f, Row("Stranger_MishapW_Fire")._Params2_k__BackingField);
        }
    }

    [Fact]
    public void The_keeper_works_from_the_game_value_and_gives_it_back_once()
    {
        var keeper = new TableKeeper();
        var half = new ScaleBy("Key", 0.5f);
        // With no change and nothing kept, there is nothing to write.
        Assert.Null(keeper.Target("Key", 1, 8f, null));
        Assert.Equal(4f, keeper.Target("Key", 1, 8f, half));
        // The kept game value 8 is scaled, not the 4 already written, so the result stays 4
        // instead of 2.
        Assert.Equal(4f, keeper.Target("Key", 1, 4f, half));
        // With the second argument at 2, 20 is used as the game's value, giving 10.
        Assert.Equal(10f, keeper.Target("Key", 2, 20f, half));
        // Dropping the change gives back the kept 20 once; the next call returns null and the
        // keeper is empty.
        Assert.Equal(20f, keeper.Target("Key", 2, 10f, null));
        Assert.Null(keeper.Target("Key", 2, 20f, null));
        Assert.True(keeper.IsEmpty);
    }

    [Fact]
    public void A_removed_change_is_still_listed_until_given_back()
    {
        var changes = new TableChanges();
        var keeper = new TableKeeper();
        var keys = new TableKeys(changes, keeper);
        changes.Set("group", [new SetTo("A", 1f), new ScaleBy("B", 2f)]);
        keeper.Target("A", 1, 3f, keys.ByKey["A"]);
        changes.Set("group", [new ScaleBy("B", 3f)]);
        // A is no longer in the group, but it stays listed after B while the keeper still holds
        // its game value.
        Assert.Equal(["B", "A"], keys.Keys);
        // B now uses the new scale of 3, so 2 becomes 6.
        Assert.Equal(6f, keys.ByKey["B"].Apply(2f));
    }

    [Fact]
    public void A_key_the_game_lacks_is_reported_once()
    {
        var changes = new TableChanges();
        changes.Set("group", [new SetTo("NoSuchSetting", 1f)]);
        var lines = new List<string>();
        var table = new GlobalTable(changes, lines.Add);
        table.Tick(0f);
        table.Tick(5f);
        // The missing key is reported on the first tick only.
        Assert.Equal(["could not hook the game value NoSuchSetting: the game has no such setting, so it keeps the game's rule"], lines);
    }
}
