/*
 * Wraps an IGameClimate and memoises its zone reads behind one lock. Each read first calls
 * ForgetOlderFrames, then answers from a dictionary, or asks the wrapped climate once and stores
 * that answer. Heat and AC answers are dropped whenever the frame number changes. TakesDeviceHeat
 * answers are dropped only when, at a frame change, the wrapped climate reports a different
 * current game.
 */
namespace GameRules.Core;

using System.Collections.Generic;

/// <summary>
/// A <see cref="IGameClimate"/> that remembers one frame's answers: pools ask the same zones several
/// times over, and asking the game each time is costly. Wrap the real one per frame; reads only, answers
/// a frame old where the game would be answering in the current millisecond.
/// </summary>
public sealed class FrameClimate : IGameClimate
{
  private readonly IGameClimate _game;
  private readonly Func<int> _frame;

  // Every answer below is a pure read of what the game holds this instant, so within one frame of one
  // game the second and later asks for the same zone would read identical state. What outlives a frame
  // is the game itself changing, so the memo's keys are the frame, and whose frame it is.
  private readonly Dictionary<int, int> _heat = new();
  private readonly Dictionary<int, bool> _acPowered = new();
  private readonly Dictionary<int, bool?> _takesHeat = new();
  private LoadedGame _cachedGame;
  /// <summary>
  /// Starting at int.MinValue makes the first read count as a new frame, unless the frame function
  /// itself returns int.MinValue, so the game is checked and the memos start clean.
  /// </summary>
  private int _cachedFrame = int.MinValue;

  /// <summary><paramref name="frame"/> names the time period an answer may be repeated within.</summary>
  public FrameClimate(IGameClimate game, Func<int> frame)
  {
    _game = game;
    _frame = frame;
  }

  /// <inheritdoc/>
  public int DeviceHeatIn(int zone)
  {
    // The single lock on _heat guards all three dictionaries as well as the cached frame and game,
    // so every read method takes it.
    lock (_heat)
    {
      ForgetOlderFrames();

      if (!_heat.TryGetValue(zone, out int heat)) _heat[zone] = heat = _game.DeviceHeatIn(zone);

      return heat;
    }
  }

  /// <inheritdoc/>
  public bool? TakesDeviceHeat(int zone)
  {
    lock (_heat)
    {
      ForgetOlderFrames();

      // A null answer is stored too, so a zone the game answered null for is not asked again until
      // the game changes.
      if (!_takesHeat.TryGetValue(zone, out bool? takes)) _takesHeat[zone] = takes = _game.TakesDeviceHeat(zone);

      return takes;
    }
  }

  /// <inheritdoc/>
  public bool IsAcPoweredIn(int zone)
  {
    lock (_heat)
    {
      ForgetOlderFrames();

      if (!_acPowered.TryGetValue(zone, out bool powered)) _acPowered[zone] = powered = _game.IsAcPoweredIn(zone);

      return powered;
    }
  }

  // Which game this is is never memoised: it's what tells one game's remembered answers from another's.
  /// <inheritdoc/>
  public LoadedGame CurrentGame() => _game.CurrentGame();

  private void ForgetOlderFrames()
  {
    int now = _frame();

    if (now == _cachedFrame) return;

    _cachedFrame = now;
    _heat.Clear();
    _acPowered.Clear();
    ForgetOtherGames();
  }

  private void ForgetOtherGames()
  {
    LoadedGame game = _game.CurrentGame();

    if (game == _cachedGame) return;

    _cachedGame = game;
    _takesHeat.Clear();
  }
}
