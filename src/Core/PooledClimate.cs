/*
 * Answers device heat, temperature and AC power per zone through a HeatPool. It falls back to the
 * game's own value where the pool does not hold the zone.
 */
namespace GameRules.Core;

/// <summary>The game's climate, read through a warmth pool: devices in the zones it holds throw one
/// whole-home heat, and all its people sit in one whole-home temperature.</summary>
public sealed class PooledClimate
{
    private readonly IGameClimate _game;
    private readonly Func<int, int> _heatIn;
    private readonly Func<int, bool> _acPoweredIn;

    public PooledClimate(HeatPool pool, IGameClimate game)
    {
        Pool = pool;
        _game = game;
        // The method groups become delegates once here, so each query reuses them instead of
        // converting them anew.
        _heatIn = game.DeviceHeatIn;
        _acPoweredIn = game.IsAcPoweredIn;
    }

    public HeatPool Pool { get; }

    public int DeviceHeat(int zone, int gameHeat) => Pool.DeviceHeatFor(zone, gameHeat, _heatIn);

    /// <summary>A pooled person reads their indoor reading plus the house's top-up. A zone the pool does
    /// not hold reads the game, and so does a zone the game gives no device-heat answer for.</summary>
    public int Temperature(int zone, int gameTemperature)
    {
        if (!Pool.Contains(zone)) return gameTemperature;
        var gameTakes = _game.TakesDeviceHeat(zone);
        // A null answer keeps the game's reading. True or false adds the pool's top-up, so 18 plus
        // a top-up of 3 reads 21.
        if (gameTakes is not { } takesHeat) return gameTemperature;
        return gameTemperature + Pool.ExtraWarmth(zone, takesHeat, _heatIn);
    }

    public bool IsAcPowered(int zone, bool gameSaysPowered) => Pool.IsAcPoweredFor(zone, gameSaysPowered, _acPoweredIn);
}
