// Jobs 1, 19 and 20: the start, live settings, and the rules log.
using BepInEx.Logging;
using GameRules.Adapters;
using GameRules.Example;

namespace GameRules.Tests;

[Collection("game")]
public sealed class StartAndLogTests(GameFixture game)
{
    /// <summary>
    /// These are the sections a first load must write to an empty config.
    /// </summary>
    private static readonly string[] Sections =
    [
        "Areas", "Climate", "Cold", "Commissions", "Companions", "Crafting", "Food", "House", "Mold", "Morale", "Rats",
        "Reach", "Restarts", "Sickness", "Spoilage", "Strangers", "Thoughts", "Visitors", "Waves", "Weather", "Zombies",
    ];

    [Fact]
    public void Load_on_an_empty_config_folder_writes_every_setting_and_starts_the_log()
    {
        // The fresh load ran without the Toolkit on an empty config folder. Its file must hold
        // each section and the spoilage description. It must also hold the range line right above
        // the default of 1, and the defaults NoRestartLimit false and WeatherSeed 1.
        var config = File.ReadAllText(Path.Combine(game.FreshFolder, "BepInEx", "config", "com.dev.survivallog.gamerules.cfg"));
        Assert.All(Sections, section => Assert.Contains($"[{section}]", config));
        Assert.Contains("## How fast food spoils, times the game's speed", config);
        Assert.Contains("# Acceptable value range: From 0.1 to 5\nSpoilageSpeed = 1\n", config);
        Assert.Contains("NoRestartLimit = false", config);
        Assert.Contains("WeatherSeed = 1", config);
        Assert.Contains("===== Game Rules 0.7.1 started", File.ReadAllText(Path.Combine(game.FreshFolder, "BepInEx", "game-rules.log")));
    }

    [Fact]
    public void Without_the_Toolkit_settings_are_applied_once_and_the_note_says_so()
    {
        // Without the Toolkit, the note is logged once. A later change to the fresh config logs
        // nothing new, and event 20225 is still created.
        Assert.Equal(1, GameFixture.Count(game.BepInExLog, OptionalLive.MissingNote));
        var before = GameFixture.Count(game.BepInExLog, "the door-smasher no longer visits");
        game.Fresh.Config.Bind("Visitors", "NoDoorSmasher", false, "").Value = true;
        Assert.Equal(before, GameFixture.Count(game.BepInExLog, "the door-smasher no longer visits"));
        Assert.NotNull(GameHost.CreateEvent(20225));
    }

    [Fact]
    public void With_the_Toolkit_a_changed_setting_is_applied_again_at_once()
    {
        // With the Toolkit, one change adds exactly one new spoilage line.
        var before = GameFixture.Count(game.BepInExLog, "food in every room spoils at 3x the game's speed");
        using (game.With("Spoilage", "SpoilageSpeed", 3f))
        {
            Assert.Equal(before + 1, GameFixture.Count(game.BepInExLog, "food in every room spoils at 3x the game's speed"));
        }
    }

    [Fact]
    public void A_message_reaches_both_logs_and_a_failed_hook_is_an_error()
    {
        var path = Path.Combine(game.PlayRoot, "game-rules.log");
        // The log points at the play log path. A plain message goes to the console at Info level.
        // A "could not hook" message is raised to Error, and both also reach the file.
        var log = new RulesLog(new ManualLogSource("Log test"), path);
        log.Write("a plain message");
        log.Write("could not hook Nothing.AtAll, it keeps the game's rules");
        Assert.Contains("[Info   :Log test] a plain message", game.BepInExLog);
        Assert.Contains("[Error  :Log test] could not hook Nothing.AtAll", game.BepInExLog);
        Assert.Contains("could not hook Nothing.AtAll", game.FileLogWith("could not hook Nothing.AtAll"));
    }

    [Fact]
    public void A_log_file_over_1_MB_is_trimmed_at_a_line()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".log");
        // There are 30,000 lines of about 47 to 51 characters each, well over 1 MB. Trimming must
        // leave 150,000 bytes to 200 KB, start at a whole line and keep the last line.
        File.WriteAllLines(path, Enumerable.Range(0, 30_000).Select(line => $"line {line} " + new string('x', 40)));
        new RulesLog(new ManualLogSource("Log test"), path).TrimIfLarge();
        var kept = File.ReadAllLines(path);
        Assert.InRange(new FileInfo(path).Length, 150_000, 200 * 1024);
        Assert.StartsWith("line ", kept[0]);
        Assert.Equal("line 29999 " + new string('x', 40), kept[^1]);
    }

    [Fact]
    public void A_failing_check_is_reported_once_per_distinct_failure()
    {
        Action<float> failing = _ => throw new InvalidOperationException("the test's check broke");
        // The always-failing check is removed in finally so later frames run clean. The same
        // failure over 0.3 seconds of frames must be reported only once.
        RulesTicker.Checks.Add(failing);
        try
        {
            GameFixture.Frames(0.3);
        }
        finally
        {
            RulesTicker.Checks.Remove(failing);
        }

        Assert.Equal(1, GameFixture.Count(game.BepInExLog, "update failed (each distinct failure reported once): System.InvalidOperationException: the test's check broke"));
    }
}
