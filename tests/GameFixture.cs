// The game the tests play, loaded once for the whole run, as Harmony's patches are process-wide.
// A first load on an empty config folder without the Toolkit shows the start; the game the rules
// are tried on is a second load with the Toolkit listed, so each test changes settings live, and
// with the settings read only at start (restarts, weather, areas) already on in its config.
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using GameRules.Example;

namespace GameRules.Tests;

[CollectionDefinition("game")]
public sealed class GameCollection : ICollectionFixture<GameFixture>;

public sealed class GameFixture
{
    private readonly StringWriter _console = new();

    public GameFixture()
    {
        Console.SetOut(_console);
        var root = Path.Combine(Path.GetTempPath(), "game-rules-tests-" + Guid.NewGuid().ToString("N"));
        GameHost.LayOut(FreshFolder = Path.Combine(root, "fresh"), withToolkit: false);
        Fresh = GameHost.Load();

        GameHost.LayOut(Path.Combine(root, "play"), withToolkit: true);
        PlayRoot = Paths.BepInExRootPath;
        File.WriteAllText(Path.Combine(Paths.ConfigPath, "com.dev.survivallog.gamerules.cfg"),
            "[Restarts]\nNoRestartLimit = true\n[Weather]\nRandomWeather = true\n[Areas]\nStartWithAllAreasOpen = true\n");
        File.WriteAllText(Path.Combine(Paths.ConfigPath, "com.dev.survivallog.wholefloorclimate.cfg"), "[Pool]\nTerrace = true\n");
        Campaign = GameHost.SetUpCampaign();
        Play = GameHost.Load();
        GameHost.RunFrames(TimeSpan.FromSeconds(1.5));
    }

    public string FreshFolder { get; }

    public Plugin Fresh { get; }

    public string PlayRoot { get; }

    public Plugin Play { get; }

    public Campaign Campaign { get; }

    public string BepInExLog => _console.ToString();

    public static int Count(string text, string line) => Regex.Matches(text, Regex.Escape(line)).Count;

    // The play log file, once it holds the line (the log writes it in the background).
    public string FileLogWith(string line)
    {
        var path = Path.Combine(PlayRoot, "game-rules.log");
        for (var tries = 0; tries < 100 && !(File.Exists(path) && File.ReadAllText(path).Contains(line)); tries++)
        {
            Thread.Sleep(20);
        }

        return File.ReadAllText(path);
    }

    public static void Frames(double seconds) => GameHost.RunFrames(TimeSpan.FromSeconds(seconds));

    public ConfigEntry<T> Entry<T>(string section, string key) => Play.Config.Bind(section, key, default(T)!, "");

    // Sets a setting in the play config (the Toolkit applies it at once) and puts it back on dispose.
    public IDisposable With<T>(string section, string key, T value)
    {
        var entry = Entry<T>(section, key);
        var before = entry.Value;
        entry.Value = value;
        return new PutBack(() => entry.Value = before);
    }

    private sealed class PutBack(Action putBack) : IDisposable
    {
        public void Dispose() => putBack();
    }
}
