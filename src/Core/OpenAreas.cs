/*
 * Works out what area tags and events need adjusting for a loaded save whose disaster has passed,
 * asking hasTag for each tag's current state. Plan picks the target tags by role, then lists the
 * open tags not yet set and the blocker tags still set. DoorsToRemove lists the warehouse door
 * event ids whose tags are already set. SkipsEvent and StaleEvents look up event ids in
 * OpeningEvents to find openings whose tag is already set.
 */
using System;
using System.Collections.Generic;

namespace GameRules.Core;

/// <summary>
/// What a role might need to say about a save day that has already run.
///
/// <para>
/// Pure over <c>hasTag</c> so it's covered without a game process.
/// </para>
/// </summary>
public static class OpenAreas
{
    public const string SecondFloor = "TAG_FLOOR_2F_UNLOCKED";
    public const string Basement = "TAG_FLOOR_B1_UNLOCKED";
    public const string ColdStorage = "WH_ColdstoreOpen";
    public const string RightHut = "WH_HutROpen";
    public const string LeftHut = "WH_HutLOpen";
    public const string Garage = "WH_GarageOpen";

    // Role ids as the game puts them in EconomyMaster.playerRoleID.
    private const int WageSlave = 1;
    /// <summary>
    /// Any other role id gets an empty plan and no doors.
    /// </summary>
    private const int Student = 2;
    private const int WarehouseManager = 3;

    /// <summary>
    /// The number of warehouse doors, each paired with the tag it opens.
    /// </summary>
    public static int WarehouseDoorCount => WarehouseDoors.Length;

    /// <summary>
    /// Example: a Student with SecondFloor set, Basement unset and TAG_STAIRS_BROKEN set gets Add
    /// [Basement] and Remove [TAG_STAIRS_BROKEN].
    /// </summary>
    public static AreaChange Plan(int role, bool isBeforeDisaster, Func<string, bool> hasTag)
    {
        if (isBeforeDisaster)
        {
            // Every empty result is the same shared Nothing instance.
            return Nothing;
        }

        (string[] Open, string[] Close) target = role switch
        {
            WageSlave or Student => (HouseAreas, HouseBlockers),
            WarehouseManager => (WarehouseAreas, Array.Empty<string>()),
            _ => (Array.Empty<string>(), Array.Empty<string>()),
        };

        // The lists stay null until a tag actually needs changing.
        List<string>? add = null;
        List<string>? remove = null;
        foreach (string tag in target.Open)
        {
            if (!hasTag(tag))
            {
                (add ??= new List<string>()).Add(tag);
            }
        }

        foreach (string tag in target.Close)
        {
            if (hasTag(tag))
            {
                (remove ??= new List<string>()).Add(tag);
            }
        }

        // No List<T> for an empty plan either — the common case runs every time a save loads.
        if (add is null && remove is null)
        {
            return Nothing;
        }

        // A plan can have one side filled and the other side empty.
        return new AreaChange(add ?? (IReadOnlyList<string>)Array.Empty<string>(), remove ?? (IReadOnlyList<string>)Array.Empty<string>());
    }

    /// <summary>
    /// Only a warehouse manager past the disaster gets door ids; for example, with RightHut and
    /// Garage set, the result is 341 then 351, in WarehouseDoors order.
    /// </summary>
    public static IReadOnlyList<int> DoorsToRemove(int role, bool isBeforeDisaster, Func<string, bool> hasTag)
    {
        if (isBeforeDisaster || role != WarehouseManager)
        {
            return Array.Empty<int>();
        }

        List<int>? removed = null;
        foreach ((int EventId, string Tag) door in WarehouseDoors)
        {
            if (hasTag(door.Tag))
            {
                (removed ??= new List<int>()).Add(door.EventId);
            }
        }

        return removed ?? (IReadOnlyList<int>)Array.Empty<int>();
    }

    /// <summary>Whether this event is one that opens an area.</summary>
    public static bool OpensArea(int eventId) => OpeningEvents.ContainsKey(eventId);

    /// <summary>
    /// Whether this event opens an area whose tag is already set, so it has nothing left to do.
    /// </summary>
    public static bool SkipsEvent(int eventId, Func<string, bool> hasTag) =>
        OpeningEvents.TryGetValue(eventId, out string? tag) && hasTag(tag);

    /// <summary>The openings that have already happened, as their event ids.</summary>
    public static IReadOnlyList<int> StaleEvents(Func<string, bool> hasTag)
    {
        // Neither role nor disaster state filters this, so every opening whose tag is set is
        // listed.
        List<int>? stale = null;
        foreach (KeyValuePair<int, string> opening in OpeningEvents)
        {
            if (hasTag(opening.Value))
            {
                (stale ??= new List<int>()).Add(opening.Key);
            }
        }

        return stale ?? (IReadOnlyList<int>)Array.Empty<int>();
    }

    // Order fixed so the planned action text reads the same every time it's built.
    private static readonly string[] HouseAreas = { SecondFloor, Basement };

    // The broken stairs and the blocked cellar travel together whenever an area is being opened.
    private static readonly string[] HouseBlockers =
    {
        "TAG_STAIRS_BROKEN",
        "TAG_CELLAR_BLOCKED",
    };

    /// <summary>
    /// Warehouse managers get no blockers to remove, only these tags to add.
    /// </summary>
    private static readonly string[] WarehouseAreas =
    {
        SecondFloor, ColdStorage, RightHut, LeftHut, Garage,
    };

    /// <summary>
    /// There are four doors, so WarehouseDoorCount is 4; each event id is paired with the tag that
    /// DoorsToRemove checks.
    /// </summary>
    private static readonly (int EventId, string Tag)[] WarehouseDoors =
    {
        (341, RightHut),    (387, LeftHut),   (347, ColdStorage), (351, Garage),
    };

    private static readonly AreaChange Nothing = new(Array.Empty<string>(), Array.Empty<string>());

    /// <summary>
    /// Several event ids map to the same tag, so once SecondFloor is set, all five of its events
    /// count as stale and SkipsEvent returns true for each.
    /// </summary>
    private static readonly Dictionary<int, string> OpeningEvents = new()
    {
        { 30028, SecondFloor },
        { 40413, SecondFloor },
        { 40416, SecondFloor },
        { 51502, SecondFloor },
        { 51507, SecondFloor },
        { 40420, Basement },
        { 40417, Basement },
        { 51503, Basement },
        { 51512, Basement },
        { 61201, ColdStorage },
        { 61202, ColdStorage },
        { 61203, RightHut },
        { 61205, RightHut },
        { 61212, LeftHut },
        { 61204, LeftHut },
        { 61210, Garage },
        { 61211, Garage },
    };
}
