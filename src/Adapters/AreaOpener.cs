/*
 * ONCE A SECOND, WHILE A CAMPAIGN RUN IS LOADED AND LIVE, CHANGES THE RUN'S TAGS SO THE LOCKED
 * AREAS OPEN, CANCELS THE RUNNING TASK EVENTS THAT OpenAreas CALLS STALE, AND DEMOLISHES THE DOOR
 * FURNITURE OF THE ROOMS IT LISTS. EVERY STEP OF A TICK READS TAGS THROUGH _tagMemo. IT IS GIVEN
 * THE TAG MANAGER'S LOOKUP FOR THE TICK AND HANDED NULL AFTERWARDS, EVEN WHEN A STEP THROWS. THE
 * TAGS ARE CHANGED FIRST, SO EVENTS AND DOORS ARE JUDGED AFTER THE AREAS ARE OPENED.
 */
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle;
using GameCore.HotUpdate.Battle.Logic;
using GameRules.Adapters;
using GameRules.Core;

namespace GameRules.Adapters;

internal sealed class AreaOpener
{
    private const float CheckSeconds = 1f;

    private readonly Action<string> _log;
    private readonly TagMemo _tagMemo = new TagMemo();
    /// <summary>
    /// THE NEXT TIME A TICK DOES WORK. IT STARTS AT ZERO, SO THE FIRST TICK WITH A NON-NEGATIVE
    /// TIME RUNS AT ONCE.
    /// </summary>
    private float _nextCheckAt;
    /// <summary>
    /// THE POINTER OF THE WORLD WHOSE DOORS ARE ALL GONE. A NEW WORLD HAS ANOTHER POINTER, SO ITS
    /// DOORS ARE CHECKED AGAIN.
    /// </summary>
    private nint _doorsGoneIn;
    /// <summary>
    /// EVENT IDS WHOSE REFUSED CANCEL HAS ALREADY BEEN LOGGED. A REFUSAL IS LOGGED ONCE, WHILE THE
    /// CANCEL IS RETRIED ON EVERY TICK.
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
        // E.G. A CALL AT 10.3 DOES THE WORK, AND THE NEXT CALL TO DO IT IS THE FIRST AT OR AFTER
        // 11.3. CALLS THAT RETURN EARLY BELOW STILL MOVE THIS MARK.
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
        // CALLED BEFORE THE TAGS CHANGE BELOW. AN EMPTY PLAN LEAVES BOTH THE TAGS AND _tagMemo
        // UNTOUCHED.
        _tagMemo.Forget();

        // REMOVALS GO BEFORE ADDITIONS, AND AN EMPTY LIST SKIPS ITS CALL.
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
            // ONLY RUNNING EVENTS ARE CANCELLED. A REFUSED CANCEL STAYS STALE AND IS TRIED AGAIN
            // ON THE NEXT TICK.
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
        // ONCE EVERY WAREHOUSE DOOR HAS BEEN LISTED FOR THIS WORLD, LATER TICKS SKIP THE SEARCH.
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
            // WALKING FROM THE LAST INDEX KEEPS THE INDICES STILL TO BE VISITED VALID IF
            // DEMOLISHING TAKES A DOOR OUT OF THIS LIST.
            for (var d = doors.Count - 1; d >= 0; d--)
            {
                GameCore.HotUpdate.Battle.Logic.AE_DisableFurniture.DemolishFurniture(doors[d]);
                _log("removed door " + roomIds[i] + ", its area is open");
            }
        }
        // THE WORLD IS MARKED DONE ONLY WHEN THE LIST HELD AS MANY ROOMS AS WarehouseDoorCount. A
        // SHORTER LIST IS SEARCHED AGAIN ON THE NEXT TICK.
        if (roomIds.Count == OpenAreas.WarehouseDoorCount)
        {
            _doorsGoneIn = world.Pointer;
        }
    }

    private static (BattleLogicWorld World, TagManager Tags, DynamicEventManager Events, int RoleId, bool IsBeforeDisaster)? ReadyRun()
    {
        // THE SINGLETONS ARE READ WITHOUT CREATING THEM, AND ANY MISSING PIECE MAKES THE TICK DO
        // NOTHING.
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
        // THE ROLE IS THE SAVE'S SELECTED PLAYER ID. THE FLAG IS TRUE ONLY WHILE THE WORLD STATE
        // IS BEFORE THE DISASTER.
        return (world, tags, events, save.PlayerSelectId,
            time.WorldStateType == WorldStateType.BeforeDisaster);
    }

    /// <summary>
    /// COPIES THE TAGS INTO THE GAME'S OWN LIST TYPE, WHICH IS WHAT RemoveTags AND AddTags TAKE.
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
