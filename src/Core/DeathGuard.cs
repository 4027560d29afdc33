/*
 * Holds the never-die setting and one flag shared by a check: CheckStarts clears it, AllowsDeath
 * sets it whenever a death is blocked, and CheckResult then turns the game's result to false. If
 * CheckStarts is skipped, a stop from an earlier check falsifies later ones.
 */
namespace GameRules.Core;

/// <summary>
/// The settings' "never die" guarantee for the neighbour and the companion: while it is on, a death is
/// stopped and the check that follows reports it as not having happened.
/// </summary>
public sealed class DeathGuard
{
    private bool _isNeverDie;
    private bool _hasStoppedDeath;

    /// <summary>Reads the setting.</summary>
    public void Use(bool neverDie) => _isNeverDie = neverDie;

    /// <summary>Forgets a death stopped before this check.</summary>
    public void CheckStarts() => _hasStoppedDeath = false;

    /// <summary>Whether a death may happen; when it may not, remembers that one was stopped.</summary>
    public bool AllowsDeath()
    {
        if (!_isNeverDie)
        {
            return true;
        }

        // The flag is set before returning, so CheckResult reports the stop even if the caller
        // ignores this false.
        _hasStoppedDeath = true;
        return false;
    }

    /// <summary>The game's result, unless a death was stopped since the check started.</summary>
    public bool CheckResult(bool gameResult) => !_hasStoppedDeath && gameResult;
}
