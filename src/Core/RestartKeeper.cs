/*
 * Decides the restart cap to hold: the game's own cap plus the restarts used, so the game's full
 * number stays available. The first cap seen is the game's own. A write is a put-back when the
 * current cap is not the one this keeper last wrote, so something else changed it.
 */
namespace GameRules.Core;

/// <summary>A cap to write, the game's own cap, and whether it puts back a cap something else changed.</summary>
public sealed record RestartWrite(int Max, int GameMax, bool IsPutBack);

public sealed class RestartKeeper
{
    private int? _gameMax;
    private int? _written;

    /// <summary>The write that is due, or null: nothing loaded (no save, or a cap of 0 or less), or the cap is right already.</summary>
    public RestartWrite? Next(int gameMax, int? used)
    {
        if (used is not { } restartsUsed || gameMax <= 0)
        {
            return null;
        }

        _gameMax ??= gameMax;
        int max = _gameMax.Value + restartsUsed;
        if (gameMax == max)
        {
            return null;
        }

        bool isPutBack = _written is not null && gameMax != _written;
        _written = max;
        return new RestartWrite(max, _gameMax.Value, isPutBack);
    }
}
