/*
 * Turns one set of food and health settings into changes to the game's tables. TableChanges
 * yields, in a fixed order, a scaling or a set for each named row whose setting differs from the
 * game's. EffectChanges maps the two cold sickness effect ids to a clamped scaling of their chance
 * row. Float settings of exactly 1 and counts equal to the game's own produce nothing, so Game
 * yields no table changes and an empty effect map. The plague switches leave through PlagueBlock
 * instead of a table change.
 */
namespace GameRules.Core;

using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// How food makes you sick, how food fatigue works, how mould spreads over food, how rats visit, the
/// plague and the cold sicknesses. Each float value is a factor on the game's own (1 is the game, 0
/// removes it); the whole counts — <see cref="MoldSprayRadius"/>, <see cref="MoldSprayCost"/>,
/// <see cref="MoldSpreadItems"/> and <see cref="MoldSeedsDay1"/> — replace the game's number instead.
/// </summary>
/// <param name="RawFoodSickChance">Chance of getting sick from raw food.</param>
/// <param name="NoFoodFatigue">Turns food fatigue off.</param>
/// <param name="FoodFatigueLength">How long food fatigue lasts, builds up and wears off.</param>
/// <param name="FoodFatiguePenalty">How hard food fatigue hits.</param>
/// <param name="MoldSprayRadius">How far one mould spray reaches (game: one).</param>
/// <param name="MoldSprayCost">How many items one mould spray uses (game: one).</param>
/// <param name="MoldyFoodSpoilSpeed">How fast the rot takes food that's gone mouldy.</param>
/// <param name="MoldSpreadInterval">How long the mould waits between spreads.</param>
/// <param name="MoldSpreadItems">How many items the mould spreads to at most each time (game: two).</param>
/// <param name="MoldSeedsDay1">How many mould seeds there are on day 1 (game: three).</param>
/// <param name="RatVisitChance">Chance of a rat visit.</param>
/// <param name="RatEscapeTime">How long the rat takes to escape.</param>
/// <param name="NoPlague">No plague.</param>
/// <param name="NoPlagueWorsening">The plague doesn't get worse.</param>
/// <param name="WindChillChance">Chance of getting "Wind chill".</param>
/// <param name="FeverChance">Chance of getting a fever.</param>
public sealed record FoodHealthSettings(
  float RawFoodSickChance,
  bool NoFoodFatigue,
  float FoodFatigueLength,
  float FoodFatiguePenalty,
  int MoldSprayRadius,
  int MoldSprayCost,
  float MoldyFoodSpoilSpeed,
  float MoldSpreadInterval,
  int MoldSpreadItems,
  int MoldSeedsDay1,
  float RatVisitChance,
  float RatEscapeTime,
  bool NoPlague,
  bool NoPlagueWorsening,
  float WindChillChance,
  float FeverChance
)
{
  /// <summary>
  /// Exactly 1 is the no-change value for every float setting: Scale, ScaleChance and EffectChanges
  /// compare against it with plain equality, so 1 emits nothing while 0.999 emits a change.
  /// </summary>
  private const float Factor = 1;

  /// <summary>The game's mould spray radius.</summary>
  public const int GameSprayRadius = 1;

  /// <summary>The game's item cost of one mould spray.</summary>
  public const int GameSprayCost = 1;

  /// <summary>The game's most items the mould spreads to each time.</summary>
  public const int GameSpreadItems = 2;

  /// <summary>The game's mould seeds on day 1.</summary>
  public const int GameSeedsDay1 = 3;

  /// <summary>Game effect 200010011: Wind chill.</summary>
  public const int WindChillEffect = 200010011;

  /// <summary>Game effect 200010012: Fever.</summary>
  public const int FeverEffect = 200010012;

  /// <summary>Effect ids <see cref="EffectChanges"/> visits.</summary>
  public static IReadOnlyList<int> SicknessEffects { get; } = new[] { WindChillEffect, FeverEffect };

  /// <summary>The game as it ships.</summary>
  public static FoodHealthSettings Game { get; } = new(Factor, false, Factor, Factor, GameSprayRadius, GameSprayCost, Factor, Factor, GameSpreadItems, GameSeedsDay1, Factor, Factor, false, false, Factor, Factor);

  /// <summary>The plague part of these settings.</summary>
  public PlagueBlock PlagueBlock => new(NoPlague, NoPlagueWorsening);

  /// <summary>
  /// Scales a chance: the result is kept between 0 and 1, since nothing is surer than certain or less
  /// likely than never.
  /// </summary>
  public sealed record ScaleChanceBy(string Key, float Factor) : TableChange(Key)
  {
    // Above a certainty just isn't one; below nothing is.
    public override float Apply(float gameValue) => Math.Clamp(gameValue * Factor, 0, 1);
  }

  /// <summary>The game table changes these settings make.</summary>
  public IEnumerable<TableChange> TableChanges()
  {
    foreach (TableChange change in ScaleChance(RawFoodSickChance, "RawFoodDebuffRate")) yield return change;

    // One factor scales all four TiredOfFood time rows, so they keep their proportions to each
    // other; a factor of 2 doubles each of them.
    foreach (TableChange change in Scale(FoodFatigueLength, "TiredOfFoodTime", "TiredOfFoodTimeAdd", "TiredOfFoodTimeMax", "TiredOfFoodTimeReduce")) yield return change;
    foreach (TableChange change in Scale(FoodFatiguePenalty, "TiredOfFood2")) yield return change;

    // Mould counts replace the game's number rather than scaling it: a radius of 3 emits SetTo
    // with 3, while a radius of 1 emits nothing.
    foreach (TableChange change in SetIfNotGame("FoodPollution_SprayRadius", MoldSprayRadius, GameSprayRadius)) yield return change;
    foreach (TableChange change in SetIfNotGame("FoodPollution_SprayItemCost", MoldSprayCost, GameSprayCost)) yield return change;
    foreach (TableChange change in Scale(MoldyFoodSpoilSpeed, "FoodPollution_ItemDecayScale")) yield return change;

    // Both interval rows get the same factor, so a MoldSpreadInterval of 0.5 halves the hours and
    // the minimum alike.
    foreach (TableChange change in Scale(MoldSpreadInterval, "FoodPollution_SpreadIntervalHours", "FoodPollution_SpreadIntervalMin")) yield return change;
    foreach (TableChange change in SetIfNotGame("FoodPollution_SpreadItemsMax", MoldSpreadItems, GameSpreadItems)) yield return change;
    foreach (TableChange change in SetIfNotGame("FoodPollution_SeedCountDay1", MoldSeedsDay1, GameSeedsDay1)) yield return change;

    // Each rat chance row is clamped on its own after scaling: with a factor of 2, a base of 0.3
    // becomes 0.6, while a maximum of 0.7 becomes 1.4 and is held at 1.
    foreach (TableChange change in ScaleChance(RatVisitChance, "RatVisit_BaseChance", "RatVisit_StepChance", "RatVisit_MaxChance")) yield return change;
    foreach (TableChange change in Scale(RatEscapeTime, "RatVisit_EscapeSeconds")) yield return change;
  }

  /// <summary>The cold sicknesses' chance table changes, keyed by effect id.</summary>
  public IReadOnlyDictionary<int, TableChange> EffectChanges()
  {
    // A new dictionary is built on each call and holds only the effects whose chance factor is not
    // exactly 1; with both factors at 1 it is returned empty.
    Dictionary<int, TableChange> changes = new();

    // The row key is the effect id in invariant digits, so a WindChillChance of 0.5 becomes
    // ScaleChanceBy with key "200010011" and factor 0.5, turning a game chance of 0.4 into 0.2.
    if (WindChillChance != Factor) changes[WindChillEffect] = new ScaleChanceBy(EffectKey(WindChillEffect), WindChillChance);
    if (FeverChance != Factor) changes[FeverEffect] = new ScaleChanceBy(EffectKey(FeverEffect), FeverChance);

    return changes;
  }

  /// <summary>The chance table row of an effect — invariant in every culture's digits.</summary>
  public static string EffectKey(int effectId) => effectId.ToString(CultureInfo.InvariantCulture);

  /// <summary>
  /// Yields one ScaleBy per key, all with the same factor, or nothing when the factor is exactly 1;
  /// as an iterator it runs only when TableChanges is enumerated.
  /// </summary>
  private static IEnumerable<TableChange> Scale(float factor, params string[] keys)
  {
    if (factor == Factor) yield break;

    foreach (string key in keys) yield return new ScaleBy(key, factor);
  }

  /// <summary>
  /// Same as Scale but with ScaleChanceBy, so each key's result is clamped between 0 and 1.
  /// </summary>
  private static IEnumerable<TableChange> ScaleChance(float factor, params string[] keys)
  {
    if (factor == Factor) yield break;

    foreach (string key in keys) yield return new ScaleChanceBy(key, factor);
  }

  // A whole count is set only when it differs from the game's, so the game's own number is left alone
  // otherwise.
  private static IEnumerable<TableChange> SetIfNotGame(string key, int value, int gameValue)
  {
    if (value == gameValue) yield break;

    yield return new SetTo(key, value);
  }
}
