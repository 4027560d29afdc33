/*
 * Reads the mod's settings from the BepInEx config file and turns each group of rules on through
 * Harmony patches or polled checks. Load binds every entry first and then applies each group.
 * Groups the game can take mid-game go to OptionalLive.Watch with an action that re-reads their
 * entries, while restart, weather and area settings are read only once. Start methods that need
 * polling add a check to the shared RulesTicker.Checks list. StartTicker runs last, so the ticker
 * component is added only when some check exists.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using GameRules.Adapters;
using GameRules.Core;
using GameRules.Settings;
using HarmonyLib;
using System;
using System.IO;
using System.Linq;

namespace GameRules;

[BepInPlugin(Guid, "Game Rules", Version), BepInDependency(OptionalLive.ToolkitGuid, BepInDependency.DependencyFlags.SoftDependency)]
public sealed class Plugin : BasePlugin
{
    /// <summary>
    /// The same id names the plugin and the Harmony instance, so every group's patches share one
    /// Harmony owner.
    /// </summary>
    private const string Guid = "com.dev.survivallog.gamerules";

    private const string Version = "0.7.1";

    public override void Load()
    {
        if (!OptionalLive.IsToolkitInstalled)
            //Without the Toolkit nothing reads the options again, so no change to them can reach a game already started
            Log.LogInfo(OptionalLive.MissingNote);

        var log = new RulesLog(Log, Path.Combine(Paths.BepInExRootPath, "game-rules.log"));
        log.TrimIfLarge();
        // Every entry is bound before any group is applied, so each setting is registered with
        // Config even when its feature stays off.
        var (rules, visitors, weather, pool, openAreas) = (BindRules(), BindVisitors(), BindWeather(), BindPool(log.Write), BindAreas());
        var harmony = new Harmony(Guid);
        // This single snapshot is the only one StartRestartCap sees, which is why NoRestartLimit
        // waits for the next game start.
        var rulesNow = rules.Read();
        log.Write($"===== Game Rules {Version} started");
        StartRestartCap(rulesNow, log.Write);

        // Each Watch call gets the action that applies a group together with the entries that
        // action reads. The action reads the entries' current values each time it runs rather than
        // capturing them here.
        OptionalLive.Watch(() => RulePatches.Use(harmony, rules.Read(), log.Write),
            rules.StopMoldSpread, rules.SpoilageSpeed);
        // VisitorBlock is built inside the lambda from the entries' values at that moment, not
        // from values taken at load.
        OptionalLive.Watch(() => VisitorPatches.Use(harmony, new VisitorBlock(visitors.NoDoorSmasher.Value, visitors.NoDebtCollector.Value), log.Write),
            visitors.NoDoorSmasher, visitors.NoDebtCollector);
        // UsePool gets the whole RulesLog rather than its Write delegate because PoolPatches also
        // needs the file-only writer.
        OptionalLive.Watch(() => UsePool(harmony, pool.Read(), log),
            pool.IndoorAndSunroom, pool.Terrace, pool.Basement);
        // Areas, weather and groups may each add checks, so all of them must run before
        // StartTicker, which looks at the list once.
        StartOpenAreas(harmony, openAreas, log.Write);
        StartWeather(weather, log.Write);
        StartGroups(harmony, log.Write);
        // If no earlier step added a check, no ticker component is attached, and nothing added to
        // Checks after this point would ever run.
        StartTicker(log.Write);
    }

    /// <summary>New groups join here.</summary>
    private void StartGroups(Harmony harmony, Action<string> log)
    {
        // One TableChanges is shared by all three groups, so the single GlobalTable check added
        // below sees the changes from each of them.
        var changes = new TableChanges();
        FoodAndHealthRules.Start(Config, harmony, changes, log);
        HouseAndZombieRules.Start(Config, harmony, changes, log);
        PeopleAndMoraleRules.Start(Config, harmony, changes, log);
        RulesTicker.Checks.Add(new GlobalTable(changes, log).Tick);
    }

    private RuleEntries BindRules()
    {
        var game = RuleSettings.Game;

        return new(
            Config.Bind("Restarts", nameof(RuleSettings.NoRestartLimit), game.NoRestartLimit,
                new ConfigDescription(
                    "Restarts never run out: however many you use, the game's full number stays available. Off: the game's limit. Takes effect at the next game start.\n重生次数不会用完：无论用了多少次，始终保留游戏原本的全部次数。关闭后使用游戏原本的次数上限。下次启动游戏时生效。",
                    null, "ModManager.Restart")),
            Config.Bind("Mold", nameof(RuleSettings.StopMoldSpread), game.StopMoldSpread,
                "Mold no longer spreads to the food next to it. Mold that is already there still clears as usual.\n霉菌不再蔓延到旁边的食物。已有的霉菌仍会照常消退。"),
            Config.Bind("Spoilage", nameof(RuleSettings.SpoilageSpeed), game.SpoilageSpeed,
                new ConfigDescription(
                    "How fast food spoils, times the game's speed: 0.5 is half as fast, 2 is twice as fast. 1 is the game's own. Fridges that keep food slower than the room keep their own speed. Food already lying somewhere picks up a new speed the next time it is moved or stored.\n食物腐败的速度，为游戏原本速度的倍数：0.5 为一半速度，2 为两倍速度。1 为游戏原本的数值。比房间保鲜更好的冰箱保持自己的速度。已经放好的食物在下次移动或存放时才会换成新的速度。",
                    new AcceptableValueRange<float>(0.1f, 5f))));
    }

    private VisitorEntries BindVisitors()
    {
        var game = VisitorBlock.Game;

        return new(
            Config.Bind("Visitors", nameof(VisitorBlock.NoDoorSmasher), game.NoDoorSmasher,
                "The angry neighbour never comes pounding on your door at night (Midnight Door Pounding).\n愤怒的邻居不会在深夜来砸门（「深夜砸门」）。"),
            Config.Bind("Visitors", nameof(VisitorBlock.NoDebtCollector), game.NoDebtCollector,
                "The loan shark never comes to collect: no warning text, no Midnight Visitors, no revenge nights. A loan you take is yours to keep. Best turned on before the first visit.\n放贷人不会上门催收：没有警告短信，没有「深夜来客」，也没有报复的夜晚。借来的钱不用还。最好在第一次上门前开启。"));
    }

    /// <summary>
    /// Only the value is kept, not the entry, so an edit to this setting has no effect until the
    /// next start.
    /// </summary>
    private bool BindAreas() => Config.Bind("Areas", "StartWithAllAreasOpen", false,
        new ConfigDescription(
            "Every area you would open with a key or a repair is open as soon as the disaster hits: the second floor and basement for the Wage Slave and the Student; the second floor, cold storage, garage and both side rooms for the Warehouse Manager. You can walk there and build there right away, and the story events that would open them are skipped, along with their rewards. Before the disaster they stay locked. Also opens them in a save already past the disaster. Takes effect at the next game start.\n所有原本需要钥匙或修理才能打开的区域在灾难发生时立即打开：打工仔和大学生的二楼和地下室；仓库管理员的二楼、冷库、车库和两侧的小屋。可以直接走过去并在那里建造，原本用来打开这些区域的剧情事件及其奖励会被跳过。灾难前这些区域仍然锁着。对已经过了灾难的存档同样生效。下次启动游戏时生效。",
            null, "ModManager.Restart")).Value;

    private WeatherSettings BindWeather()
    {
        var game = WeatherSettings.Game;
        // RandomWeather and WeatherSeed are kept as plain values and read once. The same seed
        // rolls the same weather, so a reload keeps it.
        var active = Config.Bind("Weather", nameof(WeatherSettings.RandomWeather), game.RandomWeather,
            new ConfigDescription(
                "Rolls new weather for the 100-day story from the chances below, in place of the game's fixed weather. Cold waves and the story's fixed-weather days stay as in the game, and the difficulty still makes weather milder or harsher. Endless mode is not changed. Takes effect at the next game start, from the first hour played; the forecast follows it.\n按下方的概率为 100 天剧情重新生成天气，取代游戏固定的天气。寒潮和剧情固定天气的日子与游戏原本相同，难度仍会让天气变好或变差。无尽模式不受影响。下次启动游戏时生效，从进入游戏后的第一个小时起，天气预报也会随之改变。",
                null, "ModManager.Restart")).Value;
        var seed = Config.Bind("Weather", "WeatherSeed", game.Seed,
            new ConfigDescription(
                "Any whole number. The same number always rolls the same weather, so a reload keeps it; change it for different weather. Takes effect at the next game start.\n任意整数。相同的数字总是生成相同的天气，所以读档后保持不变；换一个数字即可得到不同的天气。下次启动游戏时生效。",
                null, "ModManager.Restart", "ModManager.ShowWhen=RandomWeather")).Value;

        // Each id passed to Chance needs a matching entry in WeatherSettings.Game.Chances, because
        // Chance looks up its default there.
        return new(active, seed, new WeatherChance[] { Chance(WeatherSettings.Clear, "ClearChance", "Clear", "晴天", game),
                                  Chance(WeatherSettings.Cloudy, "CloudyChance", "Cloudy", "阴天", game),
                                  Chance(WeatherSettings.Rain, "RainChance", "Rainy", "雨天", game),
                                  Chance(WeatherSettings.HeavyRain, "HeavyRainChance", "Heavy Rain", "暴雨", game),
                                  Chance(WeatherSettings.ContinuousRain, "ContinuousRainChance", "Continuous Rain", "持续阴雨", game),
                                  Chance(WeatherSettings.Smog, "SmogChance", "Heavy Smog", "大雾霾天", game) });
    }

    private WeatherChance Chance(int weather, string key, string english, string chinese, WeatherSettings game)
    {
        // First throws InvalidOperationException if the game defaults hold no chance for this id,
        // and Load would stop there.
        var percent = game.Chances.First(chance => chance.Weather == weather).Chance;

        // Each share is limited to 0 to 100, and shares count against their total. For example,
        // clear at 30 with all shares summing to 60 comes up about one roll in two.
        return new(weather, Config.Bind("Weather", key, percent,
            new ConfigDescription(
                $"The chance of {english} with RandomWeather on. The chances are shares, so they need not add up to 100; 0 means never. Takes effect at the next game start.\n"
                + $"开启 RandomWeather 后「{chinese}」的概率。各项概率按比例分配，加起来不必等于 100；0 表示从不出现。下次启动游戏时生效。",
                new AcceptableValueRange<float>(0f, 100f), "ModManager.Restart", "ModManager.ShowWhen=RandomWeather")).Value);
    }

    private PoolEntries BindPool(Action<string> log)
    {
        // This is checked before the Bind calls below add the Climate entries, so it reflects
        // whether the section existed before this run.
        var existing = ClimateMove.HasClimateSection(Config);
        var pool = PoolSettings.Default;
        var indoor = Config.Bind("Climate", nameof(PoolSettings.IndoorAndSunroom), pool.IndoorAndSunroom,
            "Running AC units, heaters and stoves in the Indoor zone or the Sunroom warm both. Off: each warms only its own zone, as in the game.\n室内或阳光房中运行的空调、电暖器和暖炉会同时温暖这两处。关闭后各自只温暖所在的区域，与游戏原本相同。");
        var terrace = Config.Bind("Climate", nameof(PoolSettings.Terrace), pool.Terrace,
            "The Terrace shares heat with the Indoor zone. The game gives the Terrace no device heat at all; on, it gets the device heat of every zone sharing with Indoor, and devices on the Terrace warm those zones too.\n露台加入室内的共享范围。游戏本身不给露台任何设备热量；开启后露台获得整个共享范围的设备热量，露台上的设备也会温暖共享范围。");
        var basement = Config.Bind("Climate", nameof(PoolSettings.Basement), pool.Basement,
            "The Basement shares heat with the Indoor zone: its devices warm the zones sharing with Indoor, and their devices warm the Basement. Off: the Basement keeps its own heat, as in the game.\n地下室加入室内的共享范围：地下室的设备温暖共享范围，共享范围的设备也温暖地下室。关闭后地下室保持自己的热量，与游戏原本相同。");

        // ImportOldPool runs after binding because it needs the bound entries, plus the earlier
        // section check, to carry old pool settings over.
        ClimateMove.ImportOldPool(Config, existing, [indoor, terrace, basement], log);
        return new(indoor, terrace, basement);
    }

    /// <summary>Only runs when on.</summary>
    private void StartRestartCap(RuleSettings settings, Action<string> log)
    {
        // When the setting is off, no check is added, and if no other feature adds one the ticker
        // is never started.
        if (!settings.NoRestartLimit)
            return;

        // A new RestartKeeper is created here and held only by this check.
        RulesTicker.Checks.Add(new RestartCapField(new RestartKeeper(), log).Tick);
        log("restarts never run out");
    }

    private static void StartWeather(WeatherSettings weather, Action<string> log)
    {
        if (weather.IsActive)
            RulesTicker.Checks.Add(new WeatherTable(weather, log).Tick);
    }

    private void StartTicker(Action<string> log)
    {
        // Count is 0 when every polling feature is off, and then no ticker component is added.
        if (RulesTicker.Checks.Count is 0)
            return;

        // Log is set before AddComponent so the ticker has a writer from its first run.
        RulesTicker.Log = log;
        _ = AddComponent<RulesTicker>();
    }

    private static void StartOpenAreas(Harmony harmony, bool openAreas, Action<string> log)
    {
        if (!openAreas)
            return;

        // The patches go in now, but the check only starts running once StartTicker attaches the
        // ticker.
        AreaPatches.Apply(harmony, log);
        RulesTicker.Checks.Add(new AreaOpener(log).Tick);
        log("every locked area opens once the disaster has hit");
    }

    /// <summary>The old heat sharing mod wins over this mod's pool.</summary>
    private static void UsePool(Harmony harmony, PoolSettings pool, RulesLog log)
    {
        // Records compare by value, so the fallback happens only when some setting differs from
        // the defaults. For example, Terrace on with the old mod present logs the message and
        // applies Default instead.
        if (pool != PoolSettings.Default && ClimateMove.IsOldModInstalled())
        {
            log.Write("Whole Floor Climate is still installed, so it keeps sharing the heat and this mod's Climate settings wait; remove WholeFloorClimate.dll to use them");
            pool = PoolSettings.Default;
        }

        // Each watched change runs this again and builds a new PooledClimate from the settings
        // current at that moment.
        PoolPatches.Use(harmony, new PooledClimate(new HeatPool(pool), new FrameClimate(new GameClimate(), UnityFrame.Count)), log.Write, log.WriteFileOnly);
    }

    private sealed record RuleEntries(ConfigEntry<bool> NoRestartLimit, ConfigEntry<bool> StopMoldSpread, ConfigEntry<float> SpoilageSpeed)
    {
        /// <summary>
        /// Every call builds a new snapshot from the entries' current values, so a kept result does
        /// not follow later edits.
        /// </summary>
        public RuleSettings Read() => new(NoRestartLimit.Value, StopMoldSpread.Value, SpoilageSpeed.Value);
    }

    private sealed record VisitorEntries(ConfigEntry<bool> NoDoorSmasher, ConfigEntry<bool> NoDebtCollector);

    private sealed record PoolEntries(ConfigEntry<bool> IndoorAndSunroom, ConfigEntry<bool> Terrace, ConfigEntry<bool> Basement)
    {
        /// <summary>
        /// Like RuleEntries.Read, this returns a fresh PoolSettings on each call, which UsePool may
        /// still swap for Default.
        /// </summary>
        public PoolSettings Read() => new(IndoorAndSunroom.Value, Terrace.Value, Basement.Value);
    }
}
