/*
 * Once a second, while a campaign run is loaded and live, changes the run's tags so the locked
 * areas open, cancels the running task events that OpenAreas calls stale, and demolishes the door
 * furniture of the rooms it lists. Every step of a tick reads tags through _tagMemo. It is given
 * the tag manager's lookup for the tick and handed null afterwards, even when a step throws. The
 * tags are changed first, so events and doors are judged after the areas are opened.
 */
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle;
using GameCore.HotUpdate.Battle.Logic;
using GameRules.Core;

namespace GameRules.Adapters;

internal sealed class AreaOpener
{
    private const float CheckSeconds = 1f;

    private readonly Action<string> _log;
    private readonly TagMemo _tagMemo = new TagMemo();
    /// <summary>
    /// The next time a tick does work. It starts at zero, so the first tick with a non-negative
    /// time runs at once.
    /// </summary>
    private float _nextCheckAt;
    /// <summary>
    /// The pointer of the world whose doors are all gone. A new world has another pointer, so its
    /// doors are checked again.
    /// </summary>
    private nint _doorsGoneIn;
    /// <summary>
    /// Event ids whose refused cancel has already been logged. A refusal is logged once, while the
    /// cancel is retried on every tick.
    /// </summary>
    private readonly HashSet<int> _reportedRefusals = new HashSet<int>();

    public AreaOpener(Action<string> log)
    {
        _log = log;
    }

    public void Tick(float now)
    {
        if (now < _nextCheckAt)
        {
            return;
        }
        // E.g. a call at 10.3 does the work, and the next call to do it is the first at or after
        // 11.3. Calls that return early below still move this mark.
        _nextCheckAt = now + CheckSeconds;

        if (ReadyRun() is not { } ready)
        {
            return;
        }
        var (world, tags, events, role, isBeforeDisaster) = ready;

        _tagMemo.Use(tags.HasTag);
        try
        {
            OpenLockedAreas(tags, role, isBeforeDisaster);
            EndStaleEvents(events);
            RemoveOpenedDoors(world, role, isBeforeDisaster);
        }
        finally
        {
            _tagMemo.Use(null);
        }
    }

    private void OpenLockedAreas(TagManager tags, int role, bool isBeforeDisaster)
    {
        var plan = OpenAreas.Plan(role, isBeforeDisaster, _tagMemo.HasTag);
        if (plan.IsEmpty)
        {
            return;
        }
        // Called before the tags change below. An empty plan leaves both the tags and _tagMemo
        // untouched.
        _tagMemo.Forget();

        // Removals go before additions, and an empty list skips its call.
        if (plan.Remove.Count > 0)
        {
            tags.RemoveTags(ToGameList(plan.Remove));
        }
        if (plan.Add.Count > 0)
        {
            tags.AddTags(ToGameList(plan.Add));
        }
        _log("opened the locked areas: added " + string.Join(", ", plan.Add)
            + "; removed " + (plan.Remove.Count > 0 ? string.Join(", ", plan.Remove) : "nothing"));
    }

    private void EndStaleEvents(DynamicEventManager events)
    {
        var stale = OpenAreas.StaleEvents(_tagMemo.HasTag);
        foreach (var eventId in stale)
        {
            // Only running events are cancelled. A refused cancel stays stale and is tried again
            // on the next tick.
            if (!events.IsEventRunning(eventId))
            {
                continue;
            }
            if (events.CancelTaskEvent(eventId))
            {
                _log("ended task " + eventId + ", its area is already open");
            }
            else if (_reportedRefusals.Add(eventId))
            {
                _log("the game would not end task " + eventId + " yet; trying again each second");
            }
        }
    }

    private void RemoveOpenedDoors(BattleLogicWorld world, int role, bool isBeforeDisaster)
    {
        // Once every warehouse door has been listed for this world, later ticks skip the search.
        if (world.Pointer == _doorsGoneIn)
        {
            return;
        }
        var roomIds = OpenAreas.DoorsToRemove(role, isBeforeDisaster, _tagMemo.HasTag);
        if (roomIds.Count == 0)
        {
            return;
        }
        var agents = world._AgentManager;
        if (agents is null)
        {
            return;
        }
        for (var i = 0; i < roomIds.Count; i++)
        {
            var doors = agents.GetFurnituresByConfigId(roomIds[i]);
            if (doors is null)
            {
                continue;
            }
            // Walking from the last index keeps the indices still to be visited valid if
            // demolishing takes a door out of this list.
            for (var d = doors.Count - 1; d >= 0; d--)
            {
                AE_DisableFurniture.DemolishFurniture(doors[d]);
                _log("removed door " + roomIds[i] + ", its area is open");
            }
        }
        // The world is marked done only when the list held as many rooms as WarehouseDoorCount. A
        // shorter list is searched again on the next tick.
        if (roomIds.Count == OpenAreas.WarehouseDoorCount)
        {
            _doorsGoneIn = world.Pointer;
        }
    }

    private static (BattleLogicWorld World, TagManager Tags, DynamicEventManager Events, int RoleId, bool IsBeforeDisaster)? ReadyRun()
    {
        // The singletons are read without creating them, and any missing piece makes the tick do
        // nothing.
        var battleMain = GameSingleton.Existing<BattleMain>();
        var world = GameSingleton.Existing<BattleLogicWorld>();
        var save = GameSingleton.Existing<GameSaveManager>()?.gameSave;
        if (battleMain is null || !battleMain._IsLoadingFinished || battleMain.IsGameOver)
        {
            return null;
        }
        if (world is null || !world.IsUpdate || world.GameModeKey != GameMode.CampaignMode || save is null)
        {
            return null;
        }
        var tags = world._TagManager;
        var time = world._GameTimeManager;
        var events = world._DynamicEventManager;
        if (tags is null || time is null || events is null)
        {
            return null;
        }
        // The role is the save's selected player id. The flag is true only while the world state
        // is before the disaster.
        return (world, tags, events, save.PlayerSelectId,
            time.WorldStateType == WorldStateType.BeforeDisaster);
    }

    /// <summary>
    /// Copies the tags into the game's own list type, which is what RemoveTags and AddTags take.
    /// </summary>
    private static Il2CppSystem.Collections.Generic.List<string> ToGameList(IEnumerable<string> tags)
    {
        var list = new Il2CppSystem.Collections.Generic.List<string>();
        foreach (var tag in tags)
        {
            list.Add(tag);
        }
        return list;
    }
}
