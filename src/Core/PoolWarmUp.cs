/*
 * Runs the pooling code once over every pooled zone so its methods are exercised before real use.
 * The results are summed into a checksum, which is returned.
 */
namespace GameRules.Core;

/// <summary>The JIT warm-up of the climate pooling code — one climate evaluation with a steady ambient,
/// with every pair pooled at once and every people-facing number read through the pool right away.</summary>
public static class PoolWarmUp
{
    public static int Run()
    {
        // All three flags are set, so every zone group is pooled.
        var pool = new HeatPool(new PoolSettings(IndoorAndSunroom: true, Terrace: true, Basement: true));
        var climate = new PooledClimate(pool, new FrameClimate(new SteadyHouse(), () => 0));
        // One pass over every pooled zone, reading each people-facing number once.
        var checksum = 0;
        foreach (var zone in pool.Members)
        {
            checksum += climate.DeviceHeat(zone, zone);
            // SteadyHouse never answers null, so every pooled zone takes the ExtraWarmth path,
            // with zone 3 passing false.
            checksum += climate.Temperature(zone, 0);
            // In SteadyHouse only zone 2 reports powered AC.
            if (climate.IsAcPowered(zone, false)) checksum++;
        }
        return checksum;
    }

    /// <summary>A house whose readings are fixed by zone. The values are the warm-up's business alone.</summary>
    private sealed class SteadyHouse : IGameClimate
    {
        public int DeviceHeatIn(int zone) => zone;
        public bool? TakesDeviceHeat(int zone) => zone != Zones.Terrace;
        public bool IsAcPoweredIn(int zone) => zone == Zones.Sunroom;
        public LoadedGame CurrentGame() => default;
    }
}
