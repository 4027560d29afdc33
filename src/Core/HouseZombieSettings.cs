/*
 * Holds every Zombie House setting as one immutable record and turns it into data-table edits.
 * Game carries the shipped values, Events splits off the storm-leak flag, and TableChanges walks
 * the settings in a fixed order. It yields a SetTo only for a setting that differs from the game,
 * then appends whatever WaveLootScale yields for WaveLoot. Because TableChanges is an iterator,
 * nothing is computed until it is enumerated, and each enumeration walks the settings again.
 */
using System.Collections.Generic;

namespace GameRules.Core;

/// <summary>
/// Everything the Zombie House can be tuned to change, settled in one place so it is an
/// object we can test rather than numbers scattered across four files that each guess what
/// game code will see.
/// </summary>
public sealed record HouseZombieSettings(
    bool NoStormLeaks,
    float ColdWaveStrength,
    int ColdResistBonus,
    bool NoStrayZombies,
    int StrayZombieStartDay,
    int StrayZombieCooldownHours,
    int StrayZombieMaxPerDay,
    int StrayZombieMaxAlive,
    float StrayZombieLeaderChance,
    float StrayZombieLoot,
    bool NoAdaptiveWaves,
    float WaveLoot)
{
    /// <summary>
    /// Its four stray-zombie counts equal the Game constants below, so those comparisons in
    /// TableChanges yield nothing for it.
    /// </summary>
    public static HouseZombieSettings Game { get; } = new(
        NoStormLeaks: false, ColdWaveStrength: 1f, ColdResistBonus: 0,
        NoStrayZombies: false, StrayZombieStartDay: GameStrayZombieStartDay, StrayZombieCooldownHours: GameStrayZombieCooldownHours,
        StrayZombieMaxPerDay: GameStrayZombieMaxPerDay, StrayZombieMaxAlive: GameStrayZombieMaxAlive, StrayZombieLeaderChance: 1f,
        StrayZombieLoot: 1f, NoAdaptiveWaves: false, WaveLoot: 1f);

    /// <summary>
    /// The values the game itself ships, used to recognise a setting left at its default.
    /// </summary>
    public const int GameStrayZombieStartDay = 7;
    public const int GameStrayZombieCooldownHours = 4;
    public const int GameStrayZombieMaxPerDay = 3;
    public const int GameStrayZombieMaxAlive = 3;

    /// <summary>The part of these settings delivered through the event records.</summary>
    public HouseEventBlock Events => new(NoStormLeaks);

    /// <summary>True only when roll-until-different actually needs the game's own variants.</summary>
    public bool RerollsStrayLoot => StrayZombieLoot > 0f && StrayZombieLoot != 1f;

    /// <summary>
    /// The changes to make to the game's data tables, each touching only what was asked
    /// for. A setting left at its default produces nothing, which is how a run with an empty
    /// config stays the exact game it was before this existed.
    /// </summary>
    public IEnumerable<TableChange> TableChanges()
    {
        if (NoStrayZombies)
        {
            yield return new SetTo("StrayZombieEnabled", 0f);
        }

        // Example: a start day of 10 differs from 7 and yields SetTo("StrayZombieMinDay", 10),
        // while a start day of 7 yields nothing.
        if (StrayZombieStartDay != GameStrayZombieStartDay)
        {
            yield return new SetTo("StrayZombieMinDay", StrayZombieStartDay);
        }

        if (StrayZombieCooldownHours != GameStrayZombieCooldownHours)
        {
            yield return new SetTo("StrayZombieCooldownHours", StrayZombieCooldownHours);
        }

        if (StrayZombieMaxPerDay != GameStrayZombieMaxPerDay)
        {
            yield return new SetTo("StrayZombieMaxPerDay", StrayZombieMaxPerDay);
        }

        if (StrayZombieMaxAlive != GameStrayZombieMaxAlive)
        {
            yield return new SetTo("StrayZombieMaxAlive", StrayZombieMaxAlive);
        }

        // Zero or below clears the loot group id. A value above zero other than 1 leaves the table
        // alone and makes RerollsStrayLoot true instead, so 0.5 gives no change here.
        if (StrayZombieLoot <= 0f)
        {
            yield return new SetTo("StrayZombieLootGroupId", 0f);
        }

        if (NoAdaptiveWaves)
        {
            yield return new SetTo("SiegeElastic_Enable", 0f);
        }

        // Wave loot changes come from WaveLootScale and are passed on in the order it yields them,
        // after all the stray-zombie and wave changes above.
        foreach (TableChange change in WaveLootScale.Changes(WaveLoot))
        {
            yield return change;
        }
    }
}
