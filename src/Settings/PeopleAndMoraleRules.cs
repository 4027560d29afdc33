/*
 * Binds the people-and-morale settings to the config file, reads them into one PeopleSettings
 * snapshot and hands that snapshot on: to the shared table under this group's key, to the Harmony
 * patches, and to the log. Start builds the entries once, then gives OptionalLive.Watch a callback
 * that repeats the read, apply and report steps, together with the full list of entries. Every
 * entry's default comes from PeopleSettings.Game, so a setting left untouched in the file keeps
 * the game's own value.
 */
namespace GameRules.Settings;

using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using GameRules.Adapters;
using GameRules.Core;
using HarmonyLib;

/// <summary>Settings for the neighbour, the companion, supported strangers, commissions, thoughts and morale.</summary>
internal static class PeopleAndMoraleRules
{
    /// <summary>
    /// Every apply files this group's table changes under this same key.
    /// </summary>
    private const string Group = "people-morale";

    /// <summary>Binds the entries and applies them now and whenever they change.</summary>
    public static void Start(ConfigFile config, Harmony harmony, TableChanges table, Action<string> log)
    {
        // The entries are bound once, before watching, so each run of the callback reads the same
        // ConfigEntry objects.
        var entries = new Entries(config);
        OptionalLive.Watch(() =>
        {
            // A fresh snapshot is taken on every run, so the table, the patches and the report all
            // see the same values, even if an entry changes while they run.
            PeopleSettings settings = entries.Read();
            // The table and the patches get the settings before the report, so the log describes
            // settings that are already in use.
            table.Set(Group, settings.TableChanges());
            PeoplePatches.Use(harmony, settings, log);
            Report(settings, log);
        }, entries.All);
    }

    private static void Report(PeopleSettings settings, Action<string> log)
    {
        // NeverDie is logged on every apply, whichever way it is set. The two checks below log
        // only when a setting differs from the game's.
        log(settings.NeverDie ? "the neighbour and companion never die" : "the neighbour and companion can die as in the game");
        // This is an exact compare against 1f. The format keeps at most two decimals: 0.5 logs
        // "0.5x" and 0.333 logs "0.33x".
        if (settings.MishapChance != 1f)
        {
            log($"supported strangers' mishaps happen at {settings.MishapChance:0.##}x the game's chance");
        }

        // string.Join writes the enum names in the list's order, for example "Rat, Fire". Settings
        // other than these three are applied without a log line.
        if (settings.MishapsOff.Count > 0)
        {
            log("supported strangers never suffer: " + string.Join(", ", settings.MishapsOff));
        }
    }

    /// <summary>
    /// Owns the ConfigEntry handles. The constructor binds them, All lists every one of them, and
    /// Read copies their current values into a new PeopleSettings.
    /// </summary>
    private sealed class Entries
    {
        private readonly ConfigEntry<bool> _neverDie;
        private readonly ConfigEntry<int> _rescueDeadline;
        private readonly ConfigEntry<float> _trustLoss;
        private readonly ConfigEntry<float> _mishapChance;
        /// <summary>
        /// Holds one bool entry per Mishap. True means that mishap is turned off.
        /// </summary>
        private readonly Dictionary<Mishap, ConfigEntry<bool>> _mishapsOff;
        private readonly ConfigEntry<float> _commissionChance;
        private readonly ConfigEntry<float> _aidPlatformChance;
        private readonly ConfigEntry<float> _thoughtFrequency;
        private readonly ConfigEntry<float> _moraleGains;
        private readonly ConfigEntry<float> _vaseMoraleCap;
        private readonly ConfigEntry<bool> _fullCraftingXp;
        private readonly ConfigEntry<float> _pickupReach;
        private readonly ConfigEntry<float> _declineTime;
        private readonly ConfigEntry<float> _basketReturnTime;
        private readonly ConfigEntry<float> _crisisChance;
        private readonly ConfigEntry<int> _dislikePenalty;
        private readonly ConfigEntry<int> _struggleCount;
        private readonly ConfigEntry<float> _returnGifts;

        public Entries(ConfigFile config)
        {
            // The game's own values serve as every entry's default.
            PeopleSettings game = PeopleSettings.Game;

            _neverDie = config.Bind("Companions", "NeverDie", game.NeverDie,
                "The neighbour and your companion never die. When the game would let one die, she stays at her weakest instead and can still be rescued.\n邻居和同行者不会死亡。游戏原本会让她死去时，她会停留在最虚弱的状态，仍然可以被救助。");
            // BepInEx clamps values outside the range, so a file value of 10 becomes 21. The lower
            // bound is the game's own day, so the deadline can only be kept or pushed later.
            _rescueDeadline = config.Bind("Companions", "RescueDeadline", game.RescueDeadline, new ConfigDescription(
                "The day after the disaster on which the neighbour and your companion die if you have not started helping them. 21 is the game's own.\n灾难后的第几天，如果还没开始帮助邻居和同行者，她们就会死去。21 为游戏原本的数值。",
                new AcceptableValueRange<int>(21, 120)));
            _declineTime = config.Bind("Companions", "DeclineTime", game.DeclineTime, new ConfigDescription(
                "How long the neighbour and your companion take to drop one condition level when you send nothing, times the game's time (48 game hours): 2 is twice as slow. 1 is the game's own.\n不送物资时，邻居和同行者的状况下降一级所需的时间，为游戏原本的倍数（48 游戏小时）：2 为下降慢一倍。1 为游戏原本的数值。",
                new AcceptableValueRange<float>(0.5f, 5f)));
            _basketReturnTime = config.Bind("Companions", "BasketReturnTime", game.BasketReturnTime, new ConfigDescription(
                "How long the basket takes to come back after you send it, times the game's time (16 to 18 game hours, less when she is weak): 0.5 is twice as fast. 1 is the game's own.\n送出后「篮子」回来所需的时间，为游戏原本的倍数（16 到 18 游戏小时，虚弱时更短）：0.5 为快一倍。1 为游戏原本的数值。",
                new AcceptableValueRange<float>(0.5f, 3f)));
            _crisisChance = config.Bind("Companions", "CrisisChance", game.CrisisChance, new ConfigDescription(
                "How likely the neighbour is to ask for help with a crisis after two days without a basket, times the game's chance (25%). 0 means never. 1 is the game's own.\n两天没有收到「篮子」后，邻居遇到「危机」向你求助的几率，为游戏原本的倍数（25%）。0 为永不发生。1 为游戏原本的数值。",
                new AcceptableValueRange<float>(0f, 3f)));
            // This is an int range, so the penalty can only be a whole number from 0 to 5.
            _dislikePenalty = config.Bind("Companions", "DislikePenalty", game.DislikePenalty, new ConfigDescription(
                "Affinity the neighbour and your companion lose when you send food they dislike. 0 means none. 1 is the game's own.\n送去邻居和同行者不喜欢的食物时失去的好感度。0 为不减少。1 为游戏原本的数值。",
                new AcceptableValueRange<int>(0, 5)));
            _struggleCount = config.Bind("Companions", "StruggleCount", game.StruggleCount, new ConfigDescription(
                "How many times the neighbour and your companion can pull through when near death, if you send enough food in time. 0 means none. 3 is the game's own.\n邻居和同行者濒死时，如果你及时送去足够的食物，她们能挺过来的次数。0 为没有。3 为游戏原本的数值。",
                new AcceptableValueRange<int>(0, 10)));
            _returnGifts = config.Bind("Companions", "ReturnGifts", game.ReturnGifts, new ConfigDescription(
                "How many gifts the neighbour sends back in the basket, times the game's count (one gift per 10 value you send): 2 is about twice as many. 1 is the game's own.\n邻居放在「篮子」里回赠的礼物数量，为游戏原本的倍数（你送出的每 10 点价值回赠一件）：2 为大约两倍。1 为游戏原本的数值。",
                new AcceptableValueRange<float>(0.5f, 5f)));
            _trustLoss = config.Bind("Strangers", "TrustLoss", game.TrustLoss, new ConfigDescription(
                "How much trust strangers you support lose each day when they go hungry or their letters go unanswered, times the game's loss. 0 means trust never drops. 1 is the game's own.\n你支援的陌生人在挨饿或来信没有回复时每天失去的「信赖」，为游戏原本的倍数。0 为信赖永不下降。1 为游戏原本的数值。",
                new AcceptableValueRange<float>(0f, 3f)));
            _mishapChance = config.Bind("Strangers", "MishapChance", game.MishapChance, new ConfigDescription(
                "How likely strangers you support are to suffer a mishap each day, times the game's chance. 0 means never. 1 is the game's own.\n你支援的陌生人每天「遭灾」的几率，为游戏原本的倍数。0 为永不遭灾。1 为游戏原本的数值。",
                new AcceptableValueRange<float>(0f, 3f)));
            // Each key in the file comes from the enum name in BindMishapOff, for example
            // Mishap.Rat gives "NoRatMishap".
            _mishapsOff = new Dictionary<Mishap, ConfigEntry<bool>>
            {
                [Mishap.Rat] = BindMishapOff(config, Mishap.Rat, "rats get into their food", "老鼠偷吃食物"),
                [Mishap.Fire] = BindMishapOff(config, Mishap.Fire, "a fire burns their materials", "「失火」烧掉材料"),
                [Mishap.Theft] = BindMishapOff(config, Mishap.Theft, "someone steals their materials", "材料被人偷走"),
                [Mishap.Facility] = BindMishapOff(config, Mishap.Facility, "something in their shelter breaks", "住处的设施损坏"),
                [Mishap.Pest] = BindMishapOff(config, Mishap.Pest, "pests eat their seeds", "虫害吃掉种子"),
                [Mishap.Injury] = BindMishapOff(config, Mishap.Injury, "they get hurt and use up medicine", "受伤并用掉药品"),
            };
            // The lower bound is 0.1, so commissions can be made rarer but never turned off. The
            // same holds for the aid platform below.
            _commissionChance = config.Bind("Commissions", "CommissionChance", game.CommissionChance, new ConfigDescription(
                "How likely a new commission is to arrive each day, times the game's chance: 0.5 is half as often. 1 is the game's own; 1.4 is close to every day.\n每天收到新委托的几率，为游戏原本的倍数：0.5 为一半。1 为游戏原本的数值；1.4 接近每天都有。",
                new AcceptableValueRange<float>(0.1f, 1.4f)));
            _aidPlatformChance = config.Bind("Commissions", "AidPlatformChance", game.AidPlatformChance, new ConfigDescription(
                "How likely a new request is to appear on the Aid Platform each day, times the game's chance: 0.5 is half as often. 1 is the game's own; 1.4 is close to every day.\n「救助平台」每天出现新求助的几率，为游戏原本的倍数：0.5 为一半。1 为游戏原本的数值；1.4 接近每天都有。",
                new AcceptableValueRange<float>(0.1f, 1.4f)));
            _thoughtFrequency = config.Bind("Thoughts", "ThoughtFrequency", game.ThoughtFrequency, new ConfigDescription(
                "How often your character thinks out loud and the guide chats, times the game's rate: 0.5 is half as often, 2 is twice as often. 1 is the game's own.\n角色自言自语和引导随机闲聊的频率，为游戏原本的倍数：0.5 为一半，2 为两倍。1 为游戏原本的数值。",
                new AcceptableValueRange<float>(0.1f, 4f)));
            _moraleGains = config.Bind("Morale", "MoraleGains", game.MoraleGains, new ConfigDescription(
                "Morale from finishing a song on the music player and from a perfect harvest, times the game's amount. 0 gives none. 1 is the game's own.\n听完一首歌和完美收获带来的「心态」，为游戏原本的倍数。0 为不增加。1 为游戏原本的数值。",
                new AcceptableValueRange<float>(0f, 5f)));
            _vaseMoraleCap = config.Bind("Morale", "VaseMoraleCap", game.VaseMoraleCap, new ConfigDescription(
                "The limit on morale from vases, times the game's limit: 2 lets twice as many vases count. 1 is the game's own.\n花瓶带来的「心态」上限，为游戏原本的倍数：2 为可以计入两倍数量的花瓶。1 为游戏原本的数值。",
                new AcceptableValueRange<float>(0.5f, 5f)));
            // This entry is a plain bool, so it has no range.
            _fullCraftingXp = config.Bind("Crafting", "FullCraftingXp", game.FullCraftingXp,
                "Recipes below your crafting level still give full proficiency. Off: the game gives less for recipes one to four levels below yours.\n低于你生产等级的配方仍然给予全部「熟练度」。关闭后，比你低一到四级的配方给予的熟练度会减少，与游戏原本相同。");
            // The minimum is 1, so pickup reach can grow but never shrink below the game's.
            _pickupReach = config.Bind("Reach", "PickupReach", game.PickupReach, new ConfigDescription(
                "How far away you can pick up dropped items, times the game's distance: 2 is twice as far. 1 is the game's own.\n拾取掉落物的距离，为游戏原本的倍数：2 为两倍远。1 为游戏原本的数值。",
                new AcceptableValueRange<float>(1f, 5f)));

            // The mishap entries are appended after the fixed ones. An entry left out of this list
            // is still read by Read, but it is not among the entries passed to Watch.
            All = new ConfigEntryBase[]
            {
                _neverDie, _rescueDeadline, _trustLoss, _mishapChance, _commissionChance, _aidPlatformChance,
                _thoughtFrequency, _moraleGains, _vaseMoraleCap, _fullCraftingXp, _pickupReach, _declineTime,
                _basketReturnTime, _crisisChance, _dislikePenalty, _struggleCount, _returnGifts,
            }.Concat(_mishapsOff.Values).ToArray();
        }

        public ConfigEntryBase[] All { get; }

        /// <summary>
        /// Arguments are positional and many neighbouring ones share a type, such as trustLoss and
        /// mishapChance, which are both float. Swapping two of them still compiles but feeds one
        /// setting into the other. The order here also differs from the field order above.
        /// </summary>
        public PeopleSettings Read() =>
            new(
                _neverDie.Value,
                _rescueDeadline.Value,
                _trustLoss.Value,
                _mishapChance.Value,
                _mishapsOff.Where(pair => pair.Value.Value).Select(pair => pair.Key).ToList(),
                _commissionChance.Value,
                _aidPlatformChance.Value,
                _thoughtFrequency.Value,
                _moraleGains.Value,
                _vaseMoraleCap.Value,
                _fullCraftingXp.Value,
                _pickupReach.Value,
                _declineTime.Value,
                _basketReturnTime.Value,
                _crisisChance.Value,
                _dislikePenalty.Value,
                _struggleCount.Value,
                _returnGifts.Value);

        /// <summary>
        /// The default is false, so every mishap can happen until a player turns it off. Renaming a
        /// Mishap member changes its key, and a value saved under the old key is then no longer
        /// read.
        /// </summary>
        private static ConfigEntry<bool> BindMishapOff(ConfigFile config, Mishap mishap, string english, string chinese) =>
            config.Bind("Strangers", $"No{mishap}Mishap", false,
                $"Strangers you support never suffer this mishap: {english}. Off: it can happen as in the game.\n" +
                $"你支援的陌生人不会遭遇这种灾祸：{chinese}。关闭后与游戏原本相同。");
    }
}
