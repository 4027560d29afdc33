/*
 * Pools device heat and AC power across the indoor zone and whichever of the sunroom, terrace and
 * basement the settings pick. A pool of indoor alone is inactive, and then every method returns
 * the game's own answer because Contains is false.
 */
namespace GameRules.Core;

public sealed class HeatPool
{
  private readonly int[] _members;

  public HeatPool(PoolSettings settings)
  {
    List<int> members = new() { Zones.Indoor };
    if (settings.IndoorAndSunroom) members.Add(Zones.Sunroom);
    if (settings.Terrace) members.Add(Zones.Terrace);
    if (settings.Basement) members.Add(Zones.Basement);

    // One member is this room and nothing else: the same room the game answers for, so there's no pool.
    _members = members.Count > 1 ? members.ToArray() : Array.Empty<int>();
  }

  public IReadOnlyList<int> Members => _members;

  public bool IsActive => _members.Length > 0;

  public bool Contains(int zone) => Array.IndexOf(_members, zone) >= 0;

  public int DeviceHeatFor(int zone, int heatInZone, Func<int, int> heatIn)
  {
    if (!Contains(zone)) return heatInZone;

    // Starts from the zone's own heat and adds each other member's: with indoor and terrace
    // pooled, asking for terrace with 4 while indoor has 6 gives 10.
    int combined = heatInZone;
    foreach (int member in _members)
      if (member != zone) combined += heatIn(member);

    return combined;
  }

  // What to add only for the zones the game isn't already adding it in.
  public int ExtraWarmth(int zone, bool gameWarmsWithDevices, Func<int, int> heatIn)
  {
    if (gameWarmsWithDevices || !Contains(zone)) return 0;

    int extra = 0;
    // Sums every member, including the zone itself, through heatIn; checked makes an overflow
    // throw instead of wrapping.
    foreach (int member in _members) extra = checked(extra + heatIn(member));

    return extra;
  }

  public bool IsAcPoweredFor(int zone, bool gameSaysPowered, Func<int, bool> poweredIn)
  {
    if (gameSaysPowered || !Contains(zone)) return gameSaysPowered;

    foreach (int member in _members)
      if (member != zone && poweredIn(member)) return true;

    return false;
  }

  public string Describe() =>
    IsActive ? string.Join(", ", _members.Select(Zones.Name)) : "nothing";
}
