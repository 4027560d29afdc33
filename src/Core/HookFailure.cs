namespace GameRules.Core;

/// <summary>
/// Recognises the messages that name what failed to hook — usually what a game version has changed out
/// from under — so a quieter listing can keep exactly those lines.
/// </summary>
public static class HookFailure
{
  /// <summary>What the patching puts in front of every one of them.</summary>
  public const string Prefix = "could not hook";

  /// <summary>Whether a message is one of those.</summary>
  public static bool Is(string message) => message.StartsWith(Prefix, StringComparison.Ordinal);
}
