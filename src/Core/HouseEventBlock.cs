/*
 * Holds the switch that stops storm leaks and answers, per event id, whether scheduling that event
 * should be blocked; Game blocks nothing.
 */
namespace GameRules.Core;

using System.Collections.Generic;

/// <summary>
/// Game events to keep from being scheduled in the house.
/// </summary>
/// <param name="NoStormLeaks">
/// Stop storms making leaks: the storm event 10010 and its leak events are never scheduled.
/// </param>
public sealed record HouseEventBlock(bool NoStormLeaks)
{
  /// <summary>
  /// BlocksEvent checks ids against this set only while NoStormLeaks is on; any other id is never
  /// blocked.
  /// </summary>
  private static readonly HashSet<int> StormLeakEvents = new() { 10010, 40700, 52700, 62700 };

  /// <summary>As the game ships it: nothing blocked.</summary>
  public static HouseEventBlock Game { get; } = new(false);

  /// <summary>Whether anything in this block needs to be off.</summary>
  public bool BlocksAny => NoStormLeaks;

  /// <summary>Whether this block stops <paramref name="eventId"/> being scheduled at all.</summary>
  /// <param name="eventId">A game event id.</param>
  /// <returns>Whether it stops it.</returns>
  public bool BlocksEvent(int eventId) => NoStormLeaks && StormLeakEvents.Contains(eventId);
}
