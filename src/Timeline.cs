/*
 * Drives a scrolling turn timeline on the host or in offline play. TimelineEvent pairs a name and
 * icon with an optional action, and Timeline keeps a fixed pool of TimelineEventGroup objects
 * filled with alternating change-turn events. On each EndTurnEvent the row slides left one slot.
 * Then the front group's events run, and that group is refilled with the next change-turn event
 * plus any power-up spawns whose ShouldSpawn returns true before moving to the back. Coroutine
 * handles are cleared on completion so later calls can tell whether a slide or fill is pending.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

public class TimelineEvent
{
    public string EventName { get; private set; } = "";
    public int IconIndex { get; private set; } = 0;
    public Sprite EventIcon { get; private set; } = null;


    public delegate void EventAction();
    private EventAction eventAction = null;

    /// <summary>
    /// Sets the display data and returns a reference to the private delegate field, so callers
    /// assign the action in the same expression, as in SetEvent(...) = action.
    /// </summary>
    public ref EventAction SetEvent(string name, int iconIndex, Sprite icon)
    {
        EventName = name;
        IconIndex = iconIndex;
        EventIcon = icon;
        return ref eventAction;
    }

    /// <summary>
    /// Does nothing when no action was assigned, as with change-turn events.
    /// </summary>
    public void ExecuteEvent()
    {
        if (eventAction == null)
            return;

        eventAction();
    }
}

public class Timeline : NetworkBehaviour
{
    public enum IconTypes
    {
        Cross,
        Circle,
        FloatingBlock,
        BridgeGap,
        Bomb,
        Fling
    }

    public Sprite[] EventIcons { get { return eventIcons; } private set { } }
    [SerializeField, Tooltip("The maximum possible number of events that can be added to the timeline. This doesn't affect how many are visible.")] private int maximumEventCount = 10;
    [SerializeField, Tooltip("The maximum number of events that will be visible to players at any given time.")] private int numberOfVisibleEvents = 10;
    [SerializeField, Tooltip("The prefab that's used to add data to the timeline in the form of images.")] private GameObject timelineEventPrefab = null;
    private List<TimelineEventGroup> timelineEvents = new List<TimelineEventGroup>();

    [SerializeField, Tooltip("The transform that all timeline events will be children of.")] private Transform eventsParent = null;
    [SerializeField] private Sprite[] eventIcons = null;

    private Coroutine initialiseTimelineCoroutine = null;
    private Coroutine fixTimelineEventPositionsCoroutine = null;
    private Coroutine moveTimelineEventsCoroutine = null;
    /// <summary>
    /// Width of one visible slot: the parent rect width divided by numberOfVisibleEvents, e.g. a
    /// width of 800 with 10 visible gives 80 per turn.
    /// </summary>
    private float changeInXPosition = 0;
    [SerializeField, Tooltip("How quickly the timeline events move along the timeline. Higher values moves the events quicker.")] private float lerpSpeed = 2;
    /// <summary>
    /// Rest position of the events row, restored after each slide.
    /// </summary>
    private Vector3 eventParentOriginalPosition = Vector2.zero;

    private GameManager gameManager = null;
    private MutatorManager mutatorManager = null;

    public override void OnDestroy()
    {
        base.OnDestroy();

        StopAllCoroutines();
        initialiseTimelineCoroutine = null;
        fixTimelineEventPositionsCoroutine = null;
        moveTimelineEventsCoroutine = null;
    }

    public void InitialiseTimeline(bool wait)
    {
        if (MatchmakingSystem.IsJoiningClient)
            return;

        // The running fill and position fix are stopped first, so two fills never write to the
        // groups at once.
        if (initialiseTimelineCoroutine != null)
        {
            StopCoroutine(initialiseTimelineCoroutine);
            initialiseTimelineCoroutine = null;
        }
        if (fixTimelineEventPositionsCoroutine != null)
        {
            StopCoroutine(fixTimelineEventPositionsCoroutine);
            fixTimelineEventPositionsCoroutine = null;
        }

        initialiseTimelineCoroutine = StartCoroutine(InitialiseStartingEvents(wait));
    }

    private void Awake()
    {
        if (MatchmakingSystem.IsJoiningClient)
            return;

        eventParentOriginalPosition = eventsParent.position;
        changeInXPosition = eventsParent.GetComponent<RectTransform>().rect.width / numberOfVisibleEvents;
    }

    private void Start()
    {
        gameManager = GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameManager>();
        mutatorManager = GameObject.FindGameObjectWithTag("Mutator Manager").GetComponent<MutatorManager>();

        if (MatchmakingSystem.IsJoiningClient)
            return;

        // Only the host or offline instance advances the timeline, so only it subscribes to turn
        // ends and creates the groups.
        gameManager.EndTurnEvent += NextEvent;

        CreateEventGameObjects();
        InitialiseTimeline(true);
    }

    private void CreateEventGameObjects()
    {
        if (MatchmakingSystem.IsJoiningClient)
            return;

        for (int i = 0; i < maximumEventCount; i++)
        {
            // Each group is parented under eventsParent. Online the host spawns it for clients;
            // offline its NetworkObject is removed.
            TimelineEventGroup group = Instantiate(timelineEventPrefab, eventsParent).GetComponent<TimelineEventGroup>();
            if (MatchmakingSystem.IsHostClient)
                group.GetComponent<NetworkObject>().Spawn(true);
            if (!MatchmakingSystem.IsOnline)
                Destroy(group.GetComponent<NetworkObject>());
            timelineEvents.Add(group);
        }
    }

    private IEnumerator InitialiseStartingEvents(bool wait)
    {
        if (wait) // Wait for the game manager to finish spawning quarters etc (This shouldn't actually be necessary, but Awake functions try to grab references to gameObjects that aren't spawned if this isn't here)
            yield return new WaitForSecondsRealtime(3);

        // Slots alternate between the current player (even slots) and the other (odd slots). Each
        // player's Index doubles as the icon index into EventIcons.
        int playerOnesIndex = gameManager.Cross.Index;
        int playerTwosIndex = gameManager.Circle.Index;
        if (gameManager.WhoseTurnIsIt == gameManager.Circle)
        {
            playerOnesIndex = gameManager.Circle.Index;
            playerTwosIndex = gameManager.Cross.Index;
        }

        for (int i = 0; i < maximumEventCount; i++)
        {
            if (i % 2 == 0)
            {
                timelineEvents[i].SetEvents(CreateChangeTurnEvent(playerOnesIndex));
            }
            else
            {
                timelineEvents[i].SetEvents(CreateChangeTurnEvent(playerTwosIndex));
            }
        }

        // Clearing the handle lets InitialiseTimeline see that no fill is pending.
        if (initialiseTimelineCoroutine != null)
        {
            StopCoroutine(initialiseTimelineCoroutine);
            initialiseTimelineCoroutine = null;
        }
        if (MatchmakingSystem.IsOnline)
            fixTimelineEventPositionsCoroutine = StartCoroutine(FixTimelineEventPositions());
    }

    /// <summary>
    /// Waits one frame, then reparents each group in list order so the child order under
    /// eventsParent matches timelineEvents.
    /// </summary>
    private IEnumerator FixTimelineEventPositions()
    {
        yield return null;
        for (int i = 0; i < timelineEvents.Count; i++)
        {
            MoveToEndOfQueue(timelineEvents[i].transform);
        }

        if (fixTimelineEventPositionsCoroutine != null)
        {
            StopCoroutine(fixTimelineEventPositionsCoroutine);
            fixTimelineEventPositionsCoroutine = null;
        }
    }

    private void NextEvent()
    {
        if (timelineEvents.Count == 0 || MatchmakingSystem.IsJoiningClient)
            return;
        // A slide still running is cut short and its rebuild applied at once with the current
        // player, so the list and row are at rest before the next slide starts.
        if (moveTimelineEventsCoroutine != null)
        {
            StopCoroutine(moveTimelineEventsCoroutine);
            moveTimelineEventsCoroutine = null;
            MoveEventsAndRebuildTimeline(gameManager.WhoseTurnIsIt.Index);
        }

        moveTimelineEventsCoroutine = StartCoroutine(LerpTimelineEvents());
    }

    private IEnumerator LerpTimelineEvents()
    {
        float timer = 0;

        // timer runs from 0 to 1 at lerpSpeed per second, so the default of 2 finishes in about
        // half a second; the row moves left by timer times one slot width.
        while (timer < 1)
        {
            timer = Mathf.Clamp01(timer + Time.deltaTime * lerpSpeed);
            eventsParent.position = eventParentOriginalPosition + Vector3.left * changeInXPosition * timer;
            yield return null;
        }

        MoveEventsAndRebuildTimeline(gameManager.NextPlayersTurn.Index);

        if (moveTimelineEventsCoroutine != null)
        {
            StopCoroutine(moveTimelineEventsCoroutine);
            moveTimelineEventsCoroutine = null;
        }
    }

    /// <summary>
    /// Detaching and reattaching makes the transform the last child of eventsParent.
    /// </summary>
    private void MoveToEndOfQueue(Transform uiTransformForEvent)
    {
        uiTransformForEvent.SetParent(null);
        uiTransformForEvent.SetParent(eventsParent);
    }

    /// <summary>
    /// Runs the front group's events, refills that same object for nextTurnsPlayerIndex and moves
    /// it to the back of both the list and the child order. Resetting the parent position at once
    /// cancels the one-slot slide.
    /// </summary>
    private void MoveEventsAndRebuildTimeline(int nextTurnsPlayerIndex)
    {
        var firstEvent = timelineEvents.First();
        firstEvent.ExecuteEvents();

        TimelineEventGroup lastEvent = timelineEvents[0];
        timelineEvents.RemoveAt(0);

        lastEvent.SetEvents(CreateEventGroup(nextTurnsPlayerIndex).ToArray());

        timelineEvents.Add(lastEvent);
        MoveToEndOfQueue(lastEvent.transform);
        eventsParent.position = eventParentOriginalPosition;
    }

    private TimelineEvent CreateChangeTurnEvent(int eventIconIndex)
    {
        TimelineEvent changeTurnEvent = new TimelineEvent();
        // Change-turn events carry no action: assigning null through the returned reference leaves
        // ExecuteEvent as a no-op.
        changeTurnEvent.SetEvent("Change Turn", eventIconIndex, EventIcons[eventIconIndex]) = null;
        return changeTurnEvent;
    }

    private TimelineEvent CreatePowerUpSpawnEvent(bool createEvent, string eventName, int eventIconIndex, TimelineEvent.EventAction eventAction)
    {
        // Returns null when the power-up should not spawn; CreateEventGroup strips these.
        if (!createEvent) return null;

        TimelineEvent timelineEvent = new TimelineEvent();
        timelineEvent.SetEvent(eventName, eventIconIndex, EventIcons[eventIconIndex]) = eventAction;
        return timelineEvent;
    }

    /// <summary>
    /// Always starts with a change-turn event. Each power-up adds its spawn event, with
    /// GenerateCounters as the action, only when ShouldSpawn returns true on this rebuild.
    /// </summary>
    private List<TimelineEvent> CreateEventGroup(int nextTurnsPlayerIndex)
    {
        List<TimelineEvent> eventGroup = new List<TimelineEvent>();

        // Change Turn
        eventGroup.Add(CreateChangeTurnEvent(nextTurnsPlayerIndex));

        // Bridge Gap
        eventGroup.Add(CreatePowerUpSpawnEvent(mutatorManager.BridgeGapPowerUp.ShouldSpawn(), mutatorManager.BridgeGapPowerUp.Name, (int)IconTypes.BridgeGap, mutatorManager.BridgeGapPowerUp.GenerateCounters));

        // Bomb
        eventGroup.Add(CreatePowerUpSpawnEvent(mutatorManager.BombPowerUp.ShouldSpawn(), mutatorManager.BombPowerUp.Name, (int)IconTypes.Bomb, mutatorManager.BombPowerUp.GenerateCounters));

        // Fling
        eventGroup.Add(CreatePowerUpSpawnEvent(mutatorManager.FlingPowerUp.ShouldSpawn(), mutatorManager.FlingPowerUp.Name, (int)IconTypes.Fling, mutatorManager.FlingPowerUp.GenerateCounters));


        // Remove nulls from the list (it's just easier to add nulls first to read from, so we check for nulls afterwards)
        for(int i = 0; i < eventGroup.Count; i++)
        {
            // RemoveAt(i--) steps back so the element shifted into slot i is checked next, e.g.
            // {turn, null, bomb, null} becomes {turn, bomb}.
            if (eventGroup[i] == null)
                eventGroup.RemoveAt(i--);
        }

        return eventGroup;
    }
}
