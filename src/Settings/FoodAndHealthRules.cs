/*
 * Turns the food-and-health section of the settings file into live game changes and a log line for
 * each rule. Start binds the entries once, builds one sickness chance table and registers its
 * tick, then gives OptionalLive.Watch a callback and every entry. Each run of that callback reads
 * a fresh settings snapshot and passes it on in a fixed order: table changes under this group's
 * key, the sickness effect changes, the appetite-loss and outbreak patches, and then the report.
 * The patches and the sickness table get only their own slice of the snapshot.
 */
using BepInEx.Configuration;
using GameRules.Adapters;
using GameRules.Core;
using HarmonyLib;
using System;

namespace GameRules.Settings;

/// <summary>
/// The rules about food and health: what eating does to you, mold and rats,
/// and the sickness and the hazards of the weather.
/// </summary>
internal static class FoodAndHealthRules
{
    /// <summary>
    /// Key under which this group's table changes are handed to TableChanges; the house-and-zombie
    /// rules pass a different key.
    /// </summary>
    private const string Group = "food-health";

    /// <summary>
    /// Must be called once per config file and Harmony instance. A second call would bind the
    /// entries again and register a second sickness tick.
    /// </summary>
    public static void Start(ConfigFile config, Harmony harmony, TableChanges table, Action<string> log)
    {
        // Binding happens here, outside the callback, so every run of the callback reads the same
        // ConfigEntry objects.
        var entries = new Entries(config);
        // Built once, and its Tick is added to RulesTicker.Checks once. Later runs of the callback
        // only call Use on this same instance, so the number of registered ticks never grows.
        var sickness = new SicknessChanceTable(log);
        RulesTicker.Checks.Add(sickness.Tick);

        // The callback takes its values from entries.Read rather than from anything captured
        // earlier, so whenever it runs it applies what the file holds at that moment.
        OptionalLive.Watch(() =>
        {
            // A single snapshot is shared by every step below, so the table, the sickness chances,
            // the patches and the log all agree on the same values.
            var settings = entries.Read();
            table.Set(Group, settings.TableChanges());
            // Only the effect-change slice of the settings goes to the sickness table. Its
            // registered tick is what acts on it.
            sickness.Use(settings.EffectChanges());
            // Gets just the NoFoodFatigue flag, while PlagueBlock gathers both outbreak options
            // into one value for the patch below.
            FoodFatiguePatches.Use(harmony, settings.NoFoodFatigue, log);
            PlaguePatches.Use(harmony, settings.PlagueBlock, log);
            // Logging runs last, after every change has been handed on, so the lines describe what
            // was just applied.
            Report(settings, log);
        }, entries.All);
    }

    /// <summary>
    /// Writes one line per rule. Multipliers go through Times, so a factor of exactly 1 yields the
    /// game's own wording instead of "1x".
    /// </summary>
    private static void Report(FoodHealthSettings settings, Action<string> log)
    {
        // For example, RawFoodSickChance 0.5 logs "eating raw food makes you sick at 0.5x the
        // game's chance".
        log(Times(settings.RawFoodSickChance,
            "eating raw food makes you sick at {0}x the game's chance",
            "eating raw food makes you sick at the game's chance"));

        log(settings.NoFoodFatigue
            ? "food fatigue (Appetite Loss) is off"
            : "food fatigue (Appetite Loss) works as in the game");

        log(Times(settings.FoodFatigueLength,
            "food fatigue lasts {0}x the game's time", "food fatigue lasts the game's time"));

        log(Times(settings.FoodFatiguePenalty,
            "food fatigue cuts what a food gives by {0}x the game's cut", "food fatigue cuts what a food gives as in the game"));

        // The spray radius and cost are plain counts, so they are logged with their values every
        // time, even at the game's defaults.
        log($"the Disinfectant Spray reaches {settings.MoldSprayRadius} cells around the spot you spray and uses {settings.MoldSprayCost} charge(s) per moldy item");

        log(Times(settings.MoldyFoodSpoilSpeed,
            "moldy food spoils at {0}x the game's speed", "moldy food spoils at the game's speed"));

        log(Times(settings.MoldSpreadInterval,
            "mold waits {0}x the game's time between spreads", "mold spreads at the game's pace"));

        // These counts are also always logged. The wording matches the entry descriptions: the
        // game may add more on top when mold is severe.
        log($"mold spreads to at most {settings.MoldSpreadItems} items each time and starts on {settings.MoldSeedsDay1} items, before the game's extra for severe mold");

        log(Times(settings.RatVisitChance,
            "rats visit at {0}x the game's chance", "rats visit at the game's chance"));

        log(Times(settings.RatEscapeTime,
            "a visiting rat stays {0}x the game's time before it escapes", "a visiting rat stays the game's time"));

        // The two outbreak flags share a single line built by DescribePlague.
        log(DescribePlague(settings.PlagueBlock));

        log(Times(settings.WindChillChance,
            "Wind Chill is caught at {0}x the game's chance", "Wind Chill is caught at the game's chance"));

        log(Times(settings.FeverChance,
            "a High Temperature is caught at {0}x the game's chance", "a High Temperature is caught at the game's chance"));
    }

    /// <summary>
    /// The comparison is exact, so only a factor of exactly 1f uses the game's wording. The "0.##"
    /// format keeps at most two decimals and drops trailing zeros: 2 prints "2", 1.5 prints "1.5",
    /// 0.333 prints "0.33". The decimal separator follows the current culture.
    /// </summary>
    private static string Times(float factor, string changed, string game) => factor != 1f ? string.Format(changed, factor.ToString("0.##")) : game;

    /// <summary>
    /// NoPlague is tested first, so when both flags are on, the line describes the stronger
    /// NoPlague rule.
    /// </summary>
    private static string DescribePlague(PlagueBlock block)
    {
        if (block.NoPlague) return "the Outbreak crisis no longer comes; one already underway gets no worse and still ends as in the game";
        if (block.NoWorsening) return "the Outbreak crisis comes as in the game but never worsens";
        return "the Outbreak crisis comes and worsens as in the game";
    }

    // The settings file.
    private sealed class Entries
    {
        /// <summary>
        /// One entry per setting. Each is read through Read and listed in All.
        /// </summary>
        private readonly ConfigEntry<float> _rawFoodSickChance;
        private readonly ConfigEntry<bool> _noFoodFatigue;
        private readonly ConfigEntry<float> _foodFatigueLength;
        private readonly ConfigEntry<float> _foodFatiguePenalty;
        private readonly ConfigEntry<int> _moldSprayRadius;
        private readonly ConfigEntry<int> _moldSprayCost;
        private readonly ConfigEntry<float> _moldyFoodSpoilSpeed;
        private readonly ConfigEntry<float> _moldSpreadInterval;
        private readonly ConfigEntry<int> _moldSpreadItems;
        private readonly ConfigEntry<int> _moldSeedsDay1;
        private readonly ConfigEntry<float> _ratVisitChance;
        private readonly ConfigEntry<float> _ratEscapeTime;
        private readonly ConfigEntry<bool> _noPlague;
        private readonly ConfigEntry<bool> _noPlagueWorsening;
        private readonly ConfigEntry<float> _windChillChance;
        private readonly ConfigEntry<float> _feverChance;

        /// <summary>
        /// Binds all sixteen entries, grouped under the sections Food, Mold, Rats and Sickness.
        /// Each default comes from FoodHealthSettings.Game, so a key missing from the file starts
        /// at the game's behaviour.
        /// </summary>
        public Entries(ConfigFile config)
        {
            var game = FoodHealthSettings.Game;

            // BepInEx's Bind returns the entry with the value already in the file, if there is
            // one. The AcceptableValueRange clamps out-of-range values, so here anything above 5
            // or below 0 is pulled back into 0 to 5.
            _rawFoodSickChance = config.Bind("Food", "RawFoodSickChance", game.RawFoodSickChance,
                new ConfigDescription(
                    "How likely eating food raw is to make you ill (Diarrhea and the like), times the game's chance. 0 means never. 1 is the game's own.\n生吃食物后生病（「腹泻」等）的几率，为游戏原本的倍数。0 为永不生病。1 为游戏原本的数值。",
                    new AcceptableValueRange<float>(0f, 5f)));

            // Switches are bound with a plain string description. They get no range because a bool
            // can only be on or off.
            _noFoodFatigue = config.Bind("Food", "NoFoodFatigue", game.NoFoodFatigue,
                "Eating the same food again and again never causes Appetite Loss, and Appetite Loss you already have clears within moments. Off: as in the game.\n" +
                "反复吃同一种食物不会再导致「厌食」，已有的厌食也会很快消除。关闭后与游戏原本相同。");

            _foodFatigueLength = config.Bind("Food", "FoodFatigueLength", game.FoodFatigueLength,
                new ConfigDescription(
                    "How long Appetite Loss lasts and how much each repeat meal adds to it, times the game's time: 0.5 is half as long. 1 is the game's own.\n「厌食」持续的时间以及每次重复进食增加的时间，为游戏原本的倍数：0.5 为一半。1 为游戏原本的数值。",
                    new AcceptableValueRange<float>(0.1f, 5f)));

            // The range stops at 2. By the description, that is where the game's half cut becomes
            // a full cut and the food gives nothing.
            _foodFatiguePenalty = config.Bind("Food", "FoodFatiguePenalty", game.FoodFatiguePenalty,
                new ConfigDescription(
                    "How much Appetite Loss cuts what a food gives you, times the game's cut, which is half: 0 means no cut, 2 means the food gives nothing. 1 is the game's own.\n「厌食」时食物效果减少的程度，为游戏原本的倍数（游戏原本减半）：0 为不减少，2 为食物没有任何效果。1 为游戏原本的数值。",
                    new AcceptableValueRange<float>(0f, 2f)));

            _moldSprayRadius = config.Bind("Mold", "MoldSprayRadius", game.MoldSprayRadius,
                new ConfigDescription(
                    "How many cells around the spot you spray the Disinfectant Spray also cleans. 0 cleans only that cell. 1 is the game's own.\n「消毒喷雾」除了喷洒的格子外，还能清理周围多少格。0 为只清理喷洒的格子。1 为游戏原本的数值。",
                    new AcceptableValueRange<int>(0, 5)));

            // The lower bound of 1 keeps a cleaning from ever costing zero charges.
            _moldSprayCost = config.Bind("Mold", "MoldSprayCost", game.MoldSprayCost,
                new ConfigDescription(
                    "How many uses of the Disinfectant Spray it takes to clean one moldy item. 1 is the game's own and the least it allows.\n清理一件发霉物品需要消耗「消毒喷雾」的次数。1 为游戏原本的数值，也是最低值。",
                    new AcceptableValueRange<int>(1, 5)));

            // The lower bound is 0.2, not 0, so moldy food always keeps spoiling at some speed.
            _moldyFoodSpoilSpeed = config.Bind("Mold", "MoldyFoodSpoilSpeed", game.MoldyFoodSpoilSpeed,
                new ConfigDescription(
                    "How fast moldy food spoils, times the game's speed. The game already spoils moldy food much faster than fresh food; 0.2 brings it close to the speed of fresh food. 1 is the game's own.\n发霉食物的腐坏速度，为游戏原本的倍数。游戏中发霉食物本来就比新鲜食物腐坏得快得多；0.2 约等于新鲜食物的速度。1 为游戏原本的数值。",
                    new AcceptableValueRange<float>(0.2f, 2f)));

            _moldSpreadInterval = config.Bind("Mold", "MoldSpreadInterval", game.MoldSpreadInterval,
                new ConfigDescription(
                    "The time between mold spreads, times the game's time: 2 spreads half as often, 0.5 twice as often. 1 is the game's own.\n「霉菌」两次扩散之间的时间，为游戏原本的倍数：2 为扩散频率减半，0.5 为两倍频率。1 为游戏原本的数值。",
                    new AcceptableValueRange<float>(0.5f, 4f)));

            _moldSpreadItems = config.Bind("Mold", "MoldSpreadItems", game.MoldSpreadItems,
                new ConfigDescription(
                    "The most items mold spreads to each time it spreads. The game adds more when mold is severe. 2 is the game's own.\n「霉菌」每次扩散最多感染的物品数量。霉菌严重时游戏会再增加。2 为游戏原本的数值。",
                    new AcceptableValueRange<int>(1, 6)));

            _moldSeedsDay1 = config.Bind("Mold", "MoldSeedsDay1", game.MoldSeedsDay1,
                new ConfigDescription(
                    "How many items turn moldy when mold first appears. The game adds more when mold is severe. 3 is the game's own.\n「霉菌」刚出现时发霉的物品数量。霉菌严重时游戏会再增加。3 为游戏原本的数值。",
                    new AcceptableValueRange<int>(1, 10)));

            _ratVisitChance = config.Bind("Rats", "RatVisitChance", game.RatVisitChance,
                new ConfigDescription(
                    "How likely a rat is to visit each day, times the game's chance, including the extra chance from stored food and its cap. 0 means rats never visit. 1 is the game's own. During a Rat Infestation the game still sends rats to every food store.\n每天老鼠来访的几率，为游戏原本的倍数，储存食物带来的额外几率及其上限也一同调整。0 为老鼠永不来访。1 为游戏原本的数值。「鼠患」期间游戏仍会让老鼠光顾每一处存放食物的地方。",
                    new AcceptableValueRange<float>(0f, 3f)));

            _ratEscapeTime = config.Bind("Rats", "RatEscapeTime", game.RatEscapeTime,
                new ConfigDescription(
                    "How long a visiting rat stays before it escapes, times the game's time: 2 gives you twice as long to catch it. 1 is the game's own.\n来访的老鼠逃走前停留的时间，为游戏原本的倍数：2 为有两倍的时间抓住它。1 为游戏原本的数值。",
                    new AcceptableValueRange<float>(0.5f, 5f)));

            _noPlague = config.Bind("Sickness", "NoPlague", game.NoPlague,
                "The Outbreak crisis never comes: no Feeling Unwell, no outbreak and no worsening. If it has already started in your save, it gets no worse and still ends as in the game. Off: as in the game.\n「疫病」危机不会到来：不会出现「身体不舒服」、疫病发作和「疫病加重」。如果存档中疫病已经开始，它不会再加重，并照常在「疫病消退」时结束。关闭后与游戏原本相同。");

            _noPlagueWorsening = config.Bind("Sickness", "NoPlagueWorsening", game.NoPlagueWorsening,
                "The Outbreak crisis still comes but never reaches Disease Worsens, even if rats are left alone. Off: as in the game.\n「疫病」危机仍会到来，但即使放任老鼠不管，也不会出现「疫病加重」。关闭后与游戏原本相同。");

            _windChillChance = config.Bind("Sickness", "WindChillChance", game.WindChillChance,
                new ConfigDescription(
                    "How likely you are to catch Wind Chill in a cold wave without heating, times the game's chance. 0 means never. 1 is the game's own. Wind Chill you already have runs its course.\n寒潮中没有取暖时患上「风寒」的几率，为游戏原本的倍数。0 为永不患上。1 为游戏原本的数值。已经患上的风寒照常持续到结束。",
                    new AcceptableValueRange<float>(0f, 2f)));

            _feverChance = config.Bind("Sickness", "FeverChance", game.FeverChance,
                new ConfigDescription(
                    "How likely you are to get a High Temperature in a cold wave without heating, times the game's chance. 0 means never. 1 is the game's own. A High Temperature you already have runs its course.\n寒潮中没有取暖时「发烧」的几率，为游戏原本的倍数。0 为永不发烧。1 为游戏原本的数值。已经发烧的照常持续到结束。",
                    new AcceptableValueRange<float>(0f, 2f)));

            // The entries are collected for OptionalLive.Watch. Any new setting must be added both
            // here and to Read.
            All = new ConfigEntryBase[]
            {
                _rawFoodSickChance, _noFoodFatigue, _foodFatigueLength, _foodFatiguePenalty,
                _moldSprayRadius, _moldSprayCost, _moldyFoodSpoilSpeed, _moldSpreadInterval,
                _moldSpreadItems, _moldSeedsDay1, _ratVisitChance, _ratEscapeTime,
                _noPlague, _noPlagueWorsening, _windChillChance, _feverChance
            };
        }

        public ConfigEntryBase[] All { get; }

        /// <summary>
        /// The arguments are positional, so their order must match the FoodHealthSettings
        /// constructor. Two swapped entries of the same type would still compile, but would feed
        /// one setting's value into the other.
        /// </summary>
        public FoodHealthSettings Read() => new(
            _rawFoodSickChance.Value, _noFoodFatigue.Value, _foodFatigueLength.Value, _foodFatiguePenalty.Value,
            _moldSprayRadius.Value, _moldSprayCost.Value, _moldyFoodSpoilSpeed.Value, _moldSpreadInterval.Value,
            _moldSpreadItems.Value, _moldSeedsDay1.Value, _ratVisitChance.Value, _ratEscapeTime.Value,
            _noPlague.Value, _noPlagueWorsening.Value, _windChillChance.Value, _feverChance.Value);
    }
}
