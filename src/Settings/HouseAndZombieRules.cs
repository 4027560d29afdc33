/*
 * Turns the house-and-zombie section of the settings file into live game changes and a log line
 * for each rule. Start binds the entries once and gives OptionalLive.Watch a callback along with
 * every entry. Each run of the callback reads a fresh snapshot, sets the table changes under this
 * group's key, hands the whole snapshot to HouseZombiePatches, and then logs it. Unlike the
 * food-and-health rules, there is no separate ticker, and the patches receive every setting at
 * once.
 */
using BepInEx.Configuration;
using GameRules.Adapters;
using GameRules.Core;
using HarmonyLib;
using System;

namespace GameRules.Settings;

/// <summary>
/// The rules about the house and the zombies: rain and cold at home, the
/// stray zombies that wander up between hordes, and the hordes themselves.
/// </summary>
internal static class HouseAndZombieRules
{
    /// <summary>
    /// Key under which this group's table changes are handed to TableChanges; it differs from the
    /// food-and-health key.
    /// </summary>
    private const string Group = "house-zombies";

    /// <summary>
    /// Must be called once. A second call would bind the entries again and start a second watch
    /// over them.
    /// </summary>
    public static void Start(ConfigFile config, Harmony harmony, TableChanges table, Action<string> log)
    {
        var entries = new Entries(config);

        // The callback reads the entries itself each time, so it always applies the values the
        // file holds when it runs.
        OptionalLive.Watch(() =>
        {
            var settings = entries.Read();
            table.Set(Group, settings.TableChanges());
            // The whole snapshot goes to the patches, so the storm, cold, stray-zombie and horde
            // rules are all applied from the same values.
            HouseZombiePatches.Use(harmony, settings, log);
            // The log follows the patching, so it describes what was just applied.
            Report(settings, log);
        }, entries.All);
    }

    /// <summary>
    /// These lines always print the value. A factor of 1 shows as "1x" and a bonus of 0 as "0 extra
    /// level(s)", because this file has no helper that swaps in the game's wording. The ":0.##"
    /// format keeps at most two decimals, so 1.25 prints "1.25" and 2 prints "2".
    /// </summary>
    private static void Report(HouseZombieSettings settings, Action<string> log)
    {
        log(settings.NoStormLeaks ? "heavy rain never leaks into the house" : "heavy rain can leak into the house as in the game");
        log($"cold weather is {settings.ColdWaveStrength:0.##}x as cold as in the game");
        log($"personal cold resistance gets {settings.ColdResistBonus} extra level(s)");
        log(StrayZombieLine(settings));
        log($"stray zombie leaders come at {settings.StrayZombieLeaderChance:0.##}x the game's chance");
        log($"a killed stray zombie drops {settings.StrayZombieLoot:0.##}x the game's loot");
        log(settings.NoAdaptiveWaves ? "zombie hordes always come at full strength" : "zombie hordes adapt to your defenses as in the game");
        log($"zombie hordes leave {settings.WaveLoot:0.##}x the game's loot for the zombies killed");
    }

    /// <summary>
    /// When stray zombies are off, the start day, cooldown and limits are left out because they
    /// have no effect. The leader and loot lines are still logged either way.
    /// </summary>
    private static string StrayZombieLine(HouseZombieSettings settings)
    {
        if (settings.NoStrayZombies) return "stray zombies never come";
        // With the game's defaults this reads "stray zombies come from day 7, 4 hour(s) apart, up
        // to 3 visit(s) a day and 3 at once".
        return $"stray zombies come from day {settings.StrayZombieStartDay}, {settings.StrayZombieCooldownHours} hour(s) apart, " +
               $"up to {settings.StrayZombieMaxPerDay} visit(s) a day and {settings.StrayZombieMaxAlive} at once";
    }

    // The settings file.
    private sealed class Entries
    {
        private readonly ConfigEntry<bool> _noStormLeaks;
        private readonly ConfigEntry<float> _coldWaveStrength;
        private readonly ConfigEntry<int> _coldResistBonus;
        private readonly ConfigEntry<bool> _noStrayZombies;
        private readonly ConfigEntry<int> _strayZombieStartDay;
        private readonly ConfigEntry<int> _strayZombieCooldownHours;
        private readonly ConfigEntry<int> _strayZombieMaxPerDay;
        private readonly ConfigEntry<int> _strayZombieMaxAlive;
        private readonly ConfigEntry<float> _strayZombieLeaderChance;
        private readonly ConfigEntry<float> _strayZombieLoot;
        private readonly ConfigEntry<bool> _noAdaptiveWaves;
        private readonly ConfigEntry<float> _waveLoot;

        /// <summary>
        /// Binds the twelve entries under the sections House, Cold, Zombies and Waves. Defaults
        /// come from HouseZombieSettings.Game, and each range is enforced by BepInEx clamping the
        /// value.
        /// </summary>
        public Entries(ConfigFile config)
        {
            var game = HouseZombieSettings.Game;

            _noStormLeaks = config.Bind("House", "NoStormLeaks", game.NoStormLeaks,
                "Heavy rain never leaks in through the windows (the Heavy Rain event never comes), so there are no leaks to deal with. Off: as in the game.\n暴雨不会再从窗缝渗入（「暴雨侵袭」事件不会出现），不需要处理漏雨。关闭后与游戏原本相同。");

            // The range goes down to 0. By the description, that makes cold days no colder than a
            // mild day rather than inverting the cold.
            _coldWaveStrength = config.Bind("Cold", "ColdWaveStrength", game.ColdWaveStrength,
                new ConfigDescription(
                    "How cold cold waves, frosty clear days and cold rain are, times the game's cold, rounded to the game's whole steps: 0 makes them no colder than a mild day, 2 is twice as cold. It changes how cold you feel, how plants grow and whether supported strangers count the day as cold. The weather and the forecast stay as in the game. 1 is the game's own.\n「寒潮」、霜晴、寒晴、凛晴和寒雨的寒冷程度，为游戏原本的倍数，取整到游戏的等级：0 为与温和的日子一样，2 为两倍寒冷。影响你感受到的寒冷、植物生长，以及你支援的陌生人是否算作寒冷天。天气和天气预报与游戏原本相同。1 为游戏原本的数值。",
                    new AcceptableValueRange<float>(0f, 3f)));

            _coldResistBonus = config.Bind("Cold", "ColdResistBonus", game.ColdResistBonus,
                new ConfigDescription(
                    "Extra levels of Personal Cold Resistance for your character, added to any from talents: each level makes the cold feel one step milder. 0 is the game's own.\n角色额外获得的「个人抗寒」等级，与天赋给予的相加：每一级让寒冷的感受减轻一档。0 为游戏原本的数值。",
                    new AcceptableValueRange<int>(0, 3)));

            _noStrayZombies = config.Bind("Zombies", "NoStrayZombies", game.NoStrayZombies,
                "Stray zombies never wander up to the house between zombie hordes. Zombie hordes still come. Off: as in the game.\n零散丧尸不会在「尸潮」之间游荡到房子附近。尸潮照常来袭。关闭后与游戏原本相同。");

            _strayZombieStartDay = config.Bind("Zombies", "StrayZombieStartDay", game.StrayZombieStartDay,
                new ConfigDescription(
                    "The day stray zombies start wandering up to the house. 7 is the game's own.\n零散丧尸开始游荡到房子附近的天数。7 为游戏原本的数值。",
                    new AcceptableValueRange<int>(1, 100)));

            // A cooldown of 0 is allowed. That leaves only the per-day and at-once limits to space
            // out the visits.
            _strayZombieCooldownHours = config.Bind("Zombies", "StrayZombieCooldownHours", game.StrayZombieCooldownHours,
                new ConfigDescription(
                    "In-game hours after a stray zombie visit before the next one can come. 4 is the game's own.\n一次零散丧尸来访后，到下一次可能来访之间的游戏内小时数。4 为游戏原本的数值。",
                    new AcceptableValueRange<int>(0, 48)));

            _strayZombieMaxPerDay = config.Bind("Zombies", "StrayZombieMaxPerDay", game.StrayZombieMaxPerDay,
                new ConfigDescription(
                    "The most stray zombie visits in one day. 3 is the game's own.\n一天内零散丧尸来访的最多次数。3 为游戏原本的数值。",
                    new AcceptableValueRange<int>(1, 10)));

            // This cap counts zombies present at the same time, while StrayZombieMaxPerDay counts
            // visits. Both are passed on separately.
            _strayZombieMaxAlive = config.Bind("Zombies", "StrayZombieMaxAlive", game.StrayZombieMaxAlive,
                new ConfigDescription(
                    "The most stray zombies around the house at once; no more come until some are killed. 3 is the game's own.\n房子附近同时存在的零散丧尸最多数量；在击杀一些之前不会再来。3 为游戏原本的数值。",
                    new AcceptableValueRange<int>(1, 20)));

            _strayZombieLeaderChance = config.Bind("Zombies", "StrayZombieLeaderChance", game.StrayZombieLeaderChance,
                new ConfigDescription(
                    "How likely a stray zombie visit is to be led by a crawler, times the game's chance (30% from about day 15 on). 0 means never. 1 is the game's own.\n零散丧尸来访时由「爬行者丧尸」带领的几率，为游戏原本的倍数（大约第 15 天起为 30%）。0 为永不出现。1 为游戏原本的数值。",
                    new AcceptableValueRange<float>(0f, 4f)));

            // By the description, a fraction becomes a chance of one more item: 1.5 drops one or
            // two.
            _strayZombieLoot = config.Bind("Zombies", "StrayZombieLoot", game.StrayZombieLoot,
                new ConfigDescription(
                    "How much a killed stray zombie drops, times the game's one item: 2 drops two, 1.5 drops one or two. 0 drops nothing. 1 is the game's own.\n击杀零散丧尸掉落的物品，为游戏原本一件的倍数：2 为两件，1.5 为一件或两件。0 为不掉落。1 为游戏原本的数值。",
                    new AcceptableValueRange<float>(0f, 5f)));

            _noAdaptiveWaves = config.Bind("Waves", "NoAdaptiveWaves", game.NoAdaptiveWaves,
                "Story zombie hordes always come at full strength. The game otherwise sends a weaker horde when your defenses are not ready for it. Off: as in the game.\n剧情「尸潮」总是以全部强度来袭。游戏原本会在你的防御还没准备好时派来较弱的尸潮。关闭后与游戏原本相同。");

            _waveLoot = config.Bind("Waves", "WaveLoot", game.WaveLoot,
                new ConfigDescription(
                    "How much loot a zombie horde leaves for the zombies you kill, times the game's: 2 gives more kinds of item and more of each for the same kills, up to twice the game's limits. 1 is the game's own.\n「尸潮」按击杀数量留下的「战利品」，为游戏原本的倍数：2 为同样的击杀获得更多种类和数量的物品，上限为游戏原本的两倍。1 为游戏原本的数值。",
                    new AcceptableValueRange<float>(0.5f, 5f)));

            // The entries are gathered for OptionalLive.Watch. Any new setting must be added both
            // here and to Read.
            All = new ConfigEntryBase[]
            {
                _noStormLeaks,
                _coldWaveStrength, _coldResistBonus,
                _noStrayZombies, _strayZombieStartDay, _strayZombieCooldownHours,
                _strayZombieMaxPerDay, _strayZombieMaxAlive, _strayZombieLeaderChance, _strayZombieLoot,
                _noAdaptiveWaves, _waveLoot
            };
        }

        public ConfigEntryBase[] All { get; }

        /// <summary>
        /// The arguments are positional and must follow the HouseZombieSettings constructor order.
        /// This is especially true for the run of int stray-zombie values, where a swap would still
        /// compile.
        /// </summary>
        public HouseZombieSettings Read() => new(
            _noStormLeaks.Value,
            _coldWaveStrength.Value, _coldResistBonus.Value,
            _noStrayZombies.Value, _strayZombieStartDay.Value, _strayZombieCooldownHours.Value,
            _strayZombieMaxPerDay.Value, _strayZombieMaxAlive.Value, _strayZombieLeaderChance.Value, _strayZombieLoot.Value,
            _noAdaptiveWaves.Value, _waveLoot.Value);
    }
}
