/*
 * Reads per-zone device heat, AC power and the loaded game.
 */
namespace GameRules.Core;

public interface IGameClimate
{
    int DeviceHeatIn(int zone);

    bool? TakesDeviceHeat(int zone);

    bool IsAcPoweredIn(int zone);

    LoadedGame CurrentGame();
}
