/*
 * Drives one networked game piece on a grid of cells. It tracks which cell holds the piece and
 * switches its Rigidbody2D between three setups: a kinematic resting setup, dynamic physics, and a
 * kinematic step-by-step slide, snapping back into a cell once it stops. Each Update, the host or
 * offline game reads the synced movementState and decides whether to start falling, squash a
 * counter below, or lock in. Joining clients only mirror that state through NetworkVariable
 * callbacks and ClientRpcs. Cell membership follows trigger enter and exit events, and every
 * instance registers in a shared static list that the static moving flag and the bulk helpers
 * read.
 */
using System.Collections.Generic;
using System.Collections;
using Unity.Netcode;
using UnityEngine;

public class Counter : NetworkBehaviour, FlingMutator.IFlingable, BridgeGapMutator.ITether
{
    /// <summary>
    /// Anything other than Player can be squashed by a heavier falling counter, and only PowerUp
    /// slides down a cell at the end of a turn.
    /// </summary>
    public enum CounterTypes
    {
        Player,
        Obstacle,
        PowerUp,
        Count
    }

    /// <summary>
    /// Each value picks a Rigidbody2D setup in ChangeMovementType: Stationary and LerpingKinematic
    /// both use the kinematic resting setup, while MovingDynamic uses gravity-driven physics.
    /// </summary>
    public enum MovementType
    {
        Stationary,
        MovingDynamic,
        LerpingKinematic
    }

    /// <summary>
    /// Written by the host or offline game; joining clients recolour through IsActiveChanged when
    /// it changes.
    /// </summary>
    public NetworkVariable<bool> IsActive { get; protected set; } = new NetworkVariable<bool>();
    /// <summary>
    /// Written by the host or offline game; joining clients swap the highlight sprite through
    /// IsScoringChanged.
    /// </summary>
    public NetworkVariable<bool> IsScoring { get; protected set; } = new NetworkVariable<bool>();

    /// <summary>
    /// Shared by every counter: each counter that stops recomputes it from allCounters, while any
    /// counter that starts moving or sliding sets it to true.
    /// </summary>
    public static bool AreAnyCountersMoving { get; protected set; } = false;

    public bool IsMoving { get; protected set; } = false;
    public Player Owner { get; private set; } = null;
    public bool VelocityIsZero
    {
        get
        {
            // Below 0.01 units per second counts as at rest, so tiny residual drift still
            // satisfies the stop checks in HasHitTopBoundary.
            return rigidBody2D.velocity.magnitude <= 0.01f;
        }
        protected set { }
    }
    /// <summary>
    /// A tethered counter won't start its own fall in the first branch of ShouldFall, and once
    /// still it counts as stopped in HasHitTopBoundary.
    /// </summary>
    public bool IsTethered { get; set; } = false;
    public bool HeldInPlaceByTethers { get; set; } = false;
    public CounterTypes CounterType
    {
        get
        {
            return counterType;
        }
        protected set
        {
            counterType = value;
        }
    }

    public Cell ParentTile
    {
        get
        {
            return parentTile;
        }
        protected set
        {
            parentTile = value;
        }
    }

    /// <summary>
    /// Unlike ParentTile, this keeps the last assigned cell after the counter leaves it, so
    /// LockCounterIntoTile can still snap back when the counter stops between cells.
    /// </summary>
    public Cell MostRecentParentTile
    {
        get
        {
            return mostRecentParentTile;
        }
        protected set
        {
            mostRecentParentTile = value;
        }
    }

    public List<BridgeGapMutator.ITether.Tether> Tethers { get; set; } = new List<BridgeGapMutator.ITether.Tether>();
    public List<SpringJoint2D> TetherJoints { get; set; } = new List<SpringJoint2D>();
    public LineRenderer LineRenderer { get; set; } = null;
    public Material TetherMaterial
    {
        get
        {
            return tetherLineMaterial;
        }
        set { }
    }

    [SerializeField]
    protected Sprite unhighlightedCounter = null;
    [SerializeField]
    protected Sprite highlightedCounter = null;
    [SerializeField]
    protected CounterTypes counterType = CounterTypes.Player;
    protected Rigidbody2D rigidBody2D = null;
    /// <summary>
    /// Also decides squashing: a falling counter crushes the one below only if its kinematicMass is
    /// strictly greater.
    /// </summary>
    [SerializeField]
    [Range(0.01f, 10.0f)]
    [Tooltip("The weight of the counter while it's stationary.")]
    private float kinematicMass = 1.0f;
    /// <summary>
    /// Derived in Awake as half of kinematicMass, e.g. 1.0 gives 0.5, and applied while the body is
    /// dynamic.
    /// </summary>
    private float dynamicMass = 1.0f;
    /// <summary>
    /// Host-authoritative; joining clients apply each change through ChangeMovementType, registered
    /// as its change callback.
    /// </summary>
    protected NetworkVariable<MovementType> movementState = new NetworkVariable<MovementType>(MovementType.Stationary);
    protected Cell parentTile = null;
    protected Cell mostRecentParentTile = null;
    /// <summary>
    /// Set only in AssignToTile, to the cell being left; ResetLerping prefers it over
    /// mostRecentParentTile.
    /// </summary>
    protected Cell previousParentTile = null;
    [SerializeField]
    [Tooltip("The sound to play as the counter is spawned.")]
    protected AudioClip spawnSound = null;
    protected AudioSource audioSource = null;
    protected TrailRenderer trailRenderer = null;
    protected GameManager gameManager = null;
    protected MutatorManager mutatorManager = null;
    protected Solutions solutionsScript = null;
    /// <summary>
    /// The counter falls only when the gravity mutator's strength is at least this value in the
    /// enum's underlying order.
    /// </summary>
    [SerializeField]
    protected GravityMutator.GravityStrengths gravityStrength = GravityMutator.GravityStrengths.Strong;
    protected BridgeGapMutator.ITether tetherInterface = null;
    [SerializeField]
    [Tooltip("A material that will be used to add texture to the counter's tether line.")]
    protected Material tetherLineMaterial = null;
    protected bool isLerping = false;
    [SerializeField]
    [Range(0.0f, 3.0f)]
    [Tooltip("The rate at which the counter will move relative to the timescale.")]
    protected float lerpSpeed = 2.0f;
    protected Vector3 startingLerpPosition = Vector3.zero;
    protected Vector3 targetLerpPosition = Vector3.zero;
    /// <summary>
    /// Interpolation factor, advanced from minimumLerpTotal toward maximumLerpTotal by
    /// LerpToPosition.
    /// </summary>
    protected float lerpTotal = minimumLerpTotal;
    protected const float maximumLerpTotal = 1.0f;
    protected const float minimumLerpTotal = 0.0f;
    protected Coroutine lerpToPositionCoroutine = null;
    /// <summary>
    /// Registry of live counters read by HaveAllCountersStoppedMoving and DestroyAllCounters; Awake
    /// adds to it and OnDestroy removes from it.
    /// </summary>
    protected static List<Counter> allCounters = new List<Counter>();

    /// <summary>
    /// Tears down shared state in turn: the moving flag, the cell link, tethers, the registry entry
    /// and the end-turn subscription.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();

        // Cleared before the recompute because this counter is still in allCounters at this point
        // and would otherwise keep the flag true.
        IsMoving = false;
        AreAnyCountersMoving = !HaveAllCountersStoppedMoving();

        // Remove reference to this counter from its parent cell.
        if (parentTile && parentTile.Counter == this)
        {
            parentTile.RemoveCounter();
            parentTile = null;
            // Destruction lands after the frame's tile refresh, so the freed cell is refreshed here.
            if (gameManager) { gameManager.UpdateTileStates(); }
        }

        // Skipped when the counter isn't tethered or when no ITether component was found in
        // GetComponents.
        if (IsTethered && tetherInterface != null)
        {
            tetherInterface.UntetherAllCounters();
        }

        if (allCounters.Contains(this))
        {
            allCounters.Remove(this);
        }

        // Paired with the subscription in Start, so the end-turn event stops calling MoveDown on
        // this counter.
        if (gameManager) { gameManager.EndTurnEvent -= MoveDown; }

        StopAllCoroutines();
    }

    /// <summary>
    /// Joining clients subscribe to changes to mirror the host's state, while the host writes the
    /// initial values instead.
    /// </summary>
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        if (MatchmakingSystem.IsJoiningClient)
        {
            IsActive.OnValueChanged += IsActiveChanged;
            IsScoring.OnValueChanged += IsScoringChanged;
            movementState.OnValueChanged += ChangeMovementType;
        }
        else
        {
            InitialiseNetworkVariables();
        }
    }

    [ClientRpc]
    public void CreateTetherClientRpc(int connectedCountersTileIndex)
    {
        // Each ClientRpc here returns early when there is no NetworkManager or it isn't listening.
        if (NetworkManager == null || !NetworkManager.IsListening) { return; }

        // Cell indices are sent instead of object references, and each side looks the counter up
        // in its own gameManager.Cells, so both boards must hold the same counter at that index.
        tetherInterface.CreateTether(gameManager.Cells[connectedCountersTileIndex].Counter);
    }

    [ClientRpc]
    public void AddLineRendererComponentClientRpc(int originCountersIndex, int connectedCountersIndex)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) { return; }

        tetherInterface.AddLineRendererComponent(gameManager.Cells[originCountersIndex].Counter, gameManager.Cells[connectedCountersIndex].Counter);
    }

    /// <summary>
    /// Static state outlives any single counter, so this clears the moving flag for a fresh game.
    /// </summary>
    public static void ResetStaticVariables()
    {
        AreAnyCountersMoving = false;
    }

    /// <summary>
    /// Sets the synced flag and recolours locally: white when active, grey when not.
    /// </summary>
    public void ToggleActiveState(bool isActive)
    {
        IsActive.Value = isActive;
        ChangeColour(isActive);
    }

    public static void DeactivateAllPlayerCounters()
    {
        var counters = FindObjectsByType<Counter>(FindObjectsSortMode.InstanceID);

        foreach (var counter in counters)
        {
            // Player pieces are picked by tag here rather than by CounterType.
            if (counter.CompareTag("Cross") || counter.CompareTag("Circle"))
            {
                counter.ToggleActiveState(false);
            }
        }
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so OnDestroy's removal from allCounters runs
    /// after this loop rather than during it.
    /// </summary>
    public static void DestroyAllCounters()
    {
        foreach (var counter in allCounters)
        {
            Destroy(counter.gameObject);
        }
    }

    public void Scoring(bool isScoring)
    {
        // Only the host or offline game writes the synced value.
        if (MatchmakingSystem.IsJoiningClient) { return; }

        IsScoring.Value = isScoring;
    }

    public void SetOwner(Player owner)
    {
        Owner = owner;
    }

    [ClientRpc]
    public void SetOwnerClientRpc()
    {
        if (NetworkManager == null || !NetworkManager.IsListening) { return; }

        // Each receiving client takes the owner from its own GameManager's turn state rather than
        // from a sent value.
        SetOwner(gameManager.WhoseTurnIsIt);
    }

    // Assign's a counter to a cell with a given index.
    public void AssignToTile(int tileIndex)
    {
        // The host first tells joining clients to repeat the assignment; their RPC handler calls
        // back into this method, which they don't re-send because they aren't the host.
        if (MatchmakingSystem.IsHostClient)
        {
            AssignToTileNonHostClientRpc(tileIndex);
        }

        // Frees the old cell before claiming the new one, so the old cell no longer points at this
        // counter.
        if (parentTile)
        {
            previousParentTile = parentTile;
            parentTile.RemoveCounter();
        }

        parentTile = gameManager.Cells[tileIndex];
        mostRecentParentTile = parentTile;
        var counterForAssignment = this;
        // Passed by ref through a local because this can't be passed as a ref argument inside a
        // class.
        parentTile.SetCounter(ref counterForAssignment);

        gameManager.AddToTileGroup(parentTile);
    }

    public void UnassignFromTile()
    {
        if (MatchmakingSystem.IsHostClient)
        {
            UnassignFromTileNonHostClientRpc();
        }

        // Assumes a current parentTile; OnTriggerExit2D calls this only when the exited cell is
        // parentTile.
        parentTile.RemoveCounter();
        parentTile = null;
    }

    [ClientRpc]
    protected void AssignToTileNonHostClientRpc(int tileIndex)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) { return; }

        // The host already applied the change before sending, so it ignores its own RPC.
        if (MatchmakingSystem.IsHostClient) { return; }

        AssignToTile(tileIndex);
    }

    [ClientRpc]
    protected void UnassignFromTileNonHostClientRpc()
    {
        if (NetworkManager == null || !NetworkManager.IsListening) { return; }

        if (MatchmakingSystem.IsHostClient) { return; }

        UnassignFromTile();
    }

    public void HighlightCounter(bool highlighted)
    {
        if (highlighted)
        {
            GetComponent<SpriteRenderer>().sprite = highlightedCounter;
        }
        else
        {
            GetComponent<SpriteRenderer>().sprite = unhighlightedCounter;
        }
    }

    /// <summary>
    /// Forwards to clients first, then returns if there is no Rigidbody2D; otherwise it switches to
    /// dynamic physics and marks this counter and the shared flag as moving.
    /// </summary>
    public void EnableMovement()
    {
        if (MatchmakingSystem.IsHostClient)
        {
            EnableMovementNonHostClientRpc();
        }

        if (!rigidBody2D) { return; }

        ChangeMovementType(movementState.Value, MovementType.MovingDynamic);
        IsMoving = true;
        AreAnyCountersMoving = true;
        // The trail shows only while moving; LockCounterIntoTile switches it off.
        trailRenderer.emitting = true;
    }

    [ClientRpc]
    protected void EnableMovementNonHostClientRpc()
    {
        if (NetworkManager == null || !NetworkManager.IsListening) { return; }

        if (MatchmakingSystem.IsHostClient) { return; }

        EnableMovement();
    }

    public void HandleMovementEvents()
    {
        HandleMovementEvents(movementState.Value);
    }

    /// <summary>
    /// True only when the gravity mutator exists, is on, and is strong enough for this counter;
    /// e.g. the default Strong setting falls only under a mutator strength at or above Strong.
    /// </summary>
    public bool UseGravity()
    {
        if (mutatorManager &&
            mutatorManager.GravityMutator.IsEnabled &&
            gravityStrength <= mutatorManager.GravityMutator.GravityStrength)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Subscribed to the end-of-turn event in Start; slides a resting power-up one cell down, but
    /// only when that cell exists and is empty.
    /// </summary>
    public void MoveDown()
    {
        if (IsMoving ||
            counterType != CounterTypes.PowerUp ||
            !parentTile ||
            !parentTile.Down.cell ||
            parentTile.Down.cell.Counter)
        {
            return;
        }

        // Stops any earlier slide and zeroes the interpolation factor before the new endpoints are
        // set.
        ResetLerping();
        startingLerpPosition = transform.position;
        // Keeps the counter's own z so only x and y change.
        targetLerpPosition = new Vector3(parentTile.Down.cell.transform.position.x, parentTile.Down.cell.transform.position.y, transform.position.z);
        isLerping = true;
        // Uses the kinematic setup so physics doesn't act on the body during the scripted slide.
        ChangeMovementType(movementState.Value, MovementType.LerpingKinematic);
        trailRenderer.emitting = true;
        lerpToPositionCoroutine = StartCoroutine(LerpToPosition());
    }

    /// <summary>
    /// Steps the slide once per physics step. With lerpSpeed 2 the factor reaches 1 after about
    /// half a second of accumulated time steps, and Vector2.Lerp clamps any overshoot so the slide
    /// ends exactly on the target.
    /// </summary>
    IEnumerator LerpToPosition()
    {
        while (isLerping && rigidBody2D)
        {
            // If gravity is switched on mid-slide, the slide is abandoned and the counter is
            // marked stationary so the gravity branch of HandleMovementEvents can take over.
            if (mutatorManager && mutatorManager.GravityMutator.IsEnabled)
            {
                if (!MatchmakingSystem.IsJoiningClient)
                {
                    movementState.Value = MovementType.Stationary;
                }
                IsMoving = false;
                AreAnyCountersMoving = !HaveAllCountersStoppedMoving();
                break;
            }

            lerpTotal += Time.deltaTime * lerpSpeed;
            rigidBody2D.MovePosition(Vector2.Lerp(startingLerpPosition, targetLerpPosition, lerpTotal));
            IsMoving = true;
            AreAnyCountersMoving = true;

            if (lerpTotal >= maximumLerpTotal)
            {
                break;
            }

            // Resuming after the physics step keeps each MovePosition call in step with the
            // physics update.
            yield return new WaitForFixedUpdate();
        }
        // Clearing isLerping here is what lets HasHitBottomBoundary report a stop, so the next
        // Update locks the counter into its cell.
        ResetLerping();
    }

    /// <summary>
    /// Runs when movement ends. It snaps to parentTile, or to the last cell held if the counter is
    /// between cells, then restores the resting body, updates the flags and trail, and checks that
    /// cell for a scoring line.
    /// </summary>
    public void LockCounterIntoTile()
    {
        var assignmentTile = parentTile ?? mostRecentParentTile;
        if (!assignmentTile) { return; }

        SetPosition(assignmentTile.transform.position);
        ChangeMovementType(movementState.Value, MovementType.Stationary);
        IsMoving = false;
        AreAnyCountersMoving = !HaveAllCountersStoppedMoving();
        trailRenderer.emitting = false;
        solutionsScript.CheckForScoringLine(assignmentTile, false);

        // Check if we can clear the rest of the board because nothing is moving anymore
        if (!AreAnyCountersMoving)
        {
            // Runs only after the last moving counter stops, so the board-wide check sees a
            // settled board.
            solutionsScript.CheckUncheckedCounters();
        }

        // A fling ends when the flung counter itself comes to rest.
        if (mutatorManager.FlingPowerUp.CounterBeingFlung == this)
        {
            mutatorManager.FlingPowerUp.StopFlinging();
        }

        if (MatchmakingSystem.IsHostClient)
        {
            // Sends the host's resting position so joining clients can correct any drift in their
            // own copy.
            ValidatePositionClientRpc(transform.position);
        }

        gameManager.UpdateTileStates();
    }

    /// <summary>
    /// True when gravity applies and the cell below holds a resting non-Player counter that is
    /// strictly lighter by kinematicMass, e.g. mass 2 over mass 1 squashes, but equal masses don't.
    /// </summary>
    public bool ShouldSquashCounterBelow()
    {
        if (UseGravity() &&
            parentTile &&
            parentTile.Down.cell &&
            parentTile.Down.cell.Counter &&
            parentTile.Down.cell.Counter.CounterType != CounterTypes.Player &&
            !parentTile.Down.cell.Counter.IsMoving &&
            kinematicMass > parentTile.Down.cell.Counter.kinematicMass)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Three separate reasons start a fall: an empty cell below while resting, untethered and under
    /// gravity; the tether component asking for it; or a lighter counter below to squash.
    /// </summary>
    protected virtual bool ShouldFall()
    {
        if (!IsMoving &&
            !IsTethered &&
            UseGravity() &&
            parentTile &&
            parentTile.Down.cell &&
            !parentTile.Down.cell.Counter)
        {
            return true;
        }
        else if (tetherInterface != null &&
                 tetherInterface.ShouldFall())
        {
            return true;
        }
        else if (ShouldSquashCounterBelow())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The two-value signature matches the NetworkVariable change callback, so joining clients
    /// register this method directly on movementState.
    /// </summary>
    protected void ChangeMovementType(MovementType oldMovementType, MovementType newMovementType)
    {
        switch (newMovementType)
        {
            case MovementType.Stationary:
                ChangeToStationaryState();
                break;
            case MovementType.MovingDynamic:
                ChangeToDynamicState();
                break;
            case MovementType.LerpingKinematic:
                // Reuses the kinematic setup, which writes Stationary to the synced state, so the
                // host must overwrite it with LerpingKinematic afterwards; swapping the order
                // would leave the state Stationary.
                ChangeToStationaryState();
                if (MatchmakingSystem.IsJoiningClient) { break; }

                movementState.Value = MovementType.LerpingKinematic;
                break;
            default:
                ChangeToStationaryState();
                break;
        }
    }

    /// <summary>
    /// Marks this counter and the shared flag as moving without changing the body setup.
    /// </summary>
    public void Flung()
    {
        IsMoving = true;
        AreAnyCountersMoving = true;
    }

    /// <summary>
    /// Volume is read from the options menu each time the sound plays.
    /// </summary>
    public void PlaySpawnSound()
    {
        audioSource.clip = spawnSound;
        audioSource.volume = OptionsMenu.SFXVolume;
        audioSource.Play();
    }

    /// <summary>
    /// Overridable; here a counter counts as stationary when either boundary check reports it has
    /// come to rest.
    /// </summary>
    protected virtual bool IsStationary()
    {
        if (HasHitTopBoundary() || HasHitBottomBoundary())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Linear scan of allCounters; an empty list counts as all stopped.
    /// </summary>
    protected bool HaveAllCountersStoppedMoving()
    {
        foreach (Counter counter in allCounters)
        {
            if (counter.IsMoving)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Destroys the counter below outright; that counter's OnDestroy then frees its cell.
    /// </summary>
    protected void SquashCounterBelow()
    {
        if (parentTile == null || parentTile.Down.cell == null || parentTile.Down.cell.Counter == null) { return; }

        Destroy(parentTile.Down.cell.Counter.gameObject);
    }

    /// <summary>
    /// Stops the slide coroutine and zeroes its endpoints and factor.
    /// </summary>
    void ResetLerping()
    {
        isLerping = false;
        lerpTotal = minimumLerpTotal;
        startingLerpPosition = Vector3.zero;
        targetLerpPosition = Vector3.zero;
        if (lerpToPositionCoroutine != null)
        {
            StopCoroutine(lerpToPositionCoroutine);
            lerpToPositionCoroutine = null;
        }
        var assignmentTile = previousParentTile ?? mostRecentParentTile;
        if (assignmentTile != null)
        {
            transform.position.Set(assignmentTile.transform.position.x, assignmentTile.transform.position.y, transform.position.z);
        }
    }

    /// <summary>
    /// Caches components and managers first, since the later steps and the spawn sound use them.
    /// </summary>
    protected virtual void Awake()
    {
        GetComponents();
        FindComponents();

        dynamicMass = 0.5f * kinematicMass;

        // Guarded so a counter is listed only once.
        if (!allCounters.Contains(this))
        {
            allCounters.Add(this);
        }

        // Offline there is no network spawn, so initial values are set here instead of in
        // OnNetworkSpawn.
        if (!MatchmakingSystem.IsOnline)
        {
            InitialiseNetworkVariables();
        }

        DisableRedundantComponents();

        PlaySpawnSound();
    }

    protected virtual void Start()
    {
        gameManager.EndTurnEvent += MoveDown;
    }

    /// <summary>
    /// Runs the movement state machine every frame; on joining clients that call returns at once.
    /// </summary>
    protected virtual void Update()
    {
        tetherInterface.DrawTethers();
        HandleMovementEvents(movementState.Value);
    }

    /// <summary>
    /// Host-side state machine: resting counters start falling when ShouldFall allows it, falling
    /// counters squash lighter counters below and lock in once stationary, and sliding counters
    /// lock in once the slide ends.
    /// </summary>
    private void HandleMovementEvents(MovementType currentMovementState)
    {
        if (MatchmakingSystem.IsJoiningClient) { return; }

        switch (currentMovementState)
        {
            case MovementType.Stationary:
                if (ShouldFall())
                {
                    EnableMovement();
                }
                break;
            case MovementType.MovingDynamic:
                if (ShouldSquashCounterBelow())
                {
                    SquashCounterBelow();
                }
                if (IsStationary())
                {
                    LockCounterIntoTile();
                }
                break;
            case MovementType.LerpingKinematic:
                if (IsStationary())
                {
                    LockCounterIntoTile();
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Entering an empty cell's trigger claims that cell; occupied cells are left to their own
    /// counter.
    /// </summary>
    protected virtual void OnTriggerEnter2D(Collider2D other)
    {
        if (MatchmakingSystem.IsJoiningClient) { return; }

        Cell cell = other.GetComponent<Cell>();
        if (!cell)
        {
            return;
        }

        if (other.CompareTag("Cell") &&                     // respond to collision with a cell object
            cell.Counter == null)                           // only collide with empty cells
        {
            AssignToTile(cell.Index);
        }
    }

    protected virtual void OnTriggerExit2D(Collider2D other)
    {
        if (MatchmakingSystem.IsJoiningClient) { return; }

        Cell cell = other.GetComponent<Cell>();
        // Exits are ignored while the body is static.
        if (!cell || rigidBody2D.bodyType == RigidbodyType2D.Static)
        {
            return;
        }

        if (other.CompareTag("Cell") &&                     // respond to exiting a collision with a cell object
            cell == parentTile)         // only consider this counter parent tile's
        {
            UnassignFromTile();
        }
    }

    protected virtual void GetComponents()
    {
        rigidBody2D = GetComponent<Rigidbody2D>();
        audioSource = GetComponent<AudioSource>();
        trailRenderer = GetComponentInChildren<TrailRenderer>();
        tetherInterface = GetComponent<BridgeGapMutator.ITether>();
    }

    /// <summary>
    /// Managers are found by tag; if the GameManager isn't found, solutionsScript stays null as
    /// well.
    /// </summary>
    protected virtual void FindComponents()
    {
        if (!gameManager)
        {
            GameObject gameManagerObject = GameObject.FindGameObjectWithTag("Game Manager");
            gameManager = gameManagerObject ? gameManagerObject.GetComponent<GameManager>() : null;
        }
        if (gameManager)
        {
            solutionsScript = gameManager.GetComponent<Solutions>();
        }

        if (!mutatorManager)
        {
            GameObject mutatorManagerObject = GameObject.FindGameObjectWithTag("Mutator Manager");
            mutatorManager = mutatorManagerObject ? mutatorManagerObject.GetComponent<MutatorManager>() : null;
        }
    }

    /// <summary>
    /// Host or offline defaults: active, not scoring, stationary.
    /// </summary>
    protected virtual void InitialiseNetworkVariables()
    {
        if (MatchmakingSystem.IsJoiningClient) { return; }

        IsActive.Value = true;
        IsScoring.Value = false;
        movementState.Value = MovementType.Stationary;
    }

    /// <summary>
    /// Joining clients lose their collider, so cell assignment on their side comes only from the
    /// host's RPCs.
    /// </summary>
    protected virtual void DisableRedundantComponents()
    {
        if (!MatchmakingSystem.IsJoiningClient) { return; }

        GetComponent<Collider2D>().enabled = false;
    }

    /// <summary>
    /// Kinematic resting setup with no gravity and the full kinematicMass; only the host writes the
    /// synced state.
    /// </summary>
    void ChangeToStationaryState()
    {
        rigidBody2D.bodyType = RigidbodyType2D.Kinematic;
        rigidBody2D.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        rigidBody2D.gravityScale = 0.0f;
        rigidBody2D.drag = 1.0f;
        rigidBody2D.mass = kinematicMass;
        if (MatchmakingSystem.IsJoiningClient) { return; }

        movementState.Value = MovementType.Stationary;
    }

    /// <summary>
    /// Falling setup: gravity on, rotation frozen, half mass and slightly higher drag.
    /// </summary>
    void ChangeToDynamicState()
    {
        rigidBody2D.bodyType = RigidbodyType2D.Dynamic;
        rigidBody2D.constraints = RigidbodyConstraints2D.FreezeRotation;
        rigidBody2D.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        rigidBody2D.gravityScale = 1.0f;
        rigidBody2D.drag = 1.15f;
        rigidBody2D.mass = dynamicMass;
        if (MatchmakingSystem.IsJoiningClient) { return; }

        movementState.Value = MovementType.MovingDynamic;
    }

    /// <summary>
    /// Moves the Rigidbody2D too, so the physics body doesn't stay at its old spot.
    /// </summary>
    void SetPosition(Vector3 newPosition)
    {
        transform.position = newPosition + Vector3.back;     // move a little bit behind, to ensure we're behind the cell
        rigidBody2D.position = transform.position;
    }

    [ClientRpc]
    void ValidatePositionClientRpc(Vector3 hostsPosition)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) { return; }

        if (MatchmakingSystem.IsHostClient) { return; }

        // Corrects the position only when it differs from the host's.
        if (transform.position != hostsPosition)
        {
            SetPosition(hostsPosition);
        }
    }

    /// <summary>
    /// With gravity on, a moving counter counts as stopped once its speed is near zero and it is
    /// tethered, away from its last cell, or has no free cell below.
    /// </summary>
    bool HasHitTopBoundary()
    {
        bool isAwayFromParentTile = mostRecentParentTile && Vector2.Distance(rigidBody2D.position, mostRecentParentTile.transform.position) >= 0.0f;

        // check if not moving but should be moving
        if (IsMoving &&
            mutatorManager &&
            mutatorManager.GravityMutator.IsEnabled &&
            VelocityIsZero &&
            (
                (!mostRecentParentTile || !mostRecentParentTile.Down.cell || mostRecentParentTile.Down.cell.Counter) ||   // check if hit the bottom or the top of other counters
                isAwayFromParentTile ||
                IsTethered                                                                                                // check if it's tethered
            )
           )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Without gravity, a moving counter counts as stopped as soon as it isn't sliding, which is
    /// how a finished MoveDown slide ends.
    /// </summary>
    bool HasHitBottomBoundary()
    {
        // check if no gravity, is moving, and no longer lerping
        if (IsMoving &&
            mutatorManager &&
            !mutatorManager.GravityMutator.IsEnabled &&
            !isLerping)
        {
            return true;
        }

        return false;
    }

    void ChangeColour(bool active)
    {
        if (active)
        {
            GetComponent<SpriteRenderer>().color = Color.white;
        }
        else
        {
            GetComponent<SpriteRenderer>().color = Color.grey;
        }
    }

    /// <summary>
    /// Registered only on joining clients, in OnNetworkSpawn.
    /// </summary>
    private void IsActiveChanged(bool oldValue, bool newValue)
    {
        ChangeColour(newValue);
    }

    private void IsScoringChanged(bool oldValue, bool newValue)
    {
        HighlightCounter(newValue);
    }

    /// <summary>
    /// Unity calls this when one of this object's 2D joints breaks.
    /// </summary>
    private void OnJointBreak2D(Joint2D brokenJoint)
    {
        MoveTowardMovingTetheredCounters();
    }

    private void MoveTowardMovingTetheredCounters()
    {
        // Acts only on the host or offline game, for a tethered counter that has tethers, while a
        // fling is in progress.
        if (!IsTethered || Tethers.Count == 0 || mutatorManager.FlingPowerUp.CounterBeingFlung == null || MatchmakingSystem.IsJoiningClient)
        {
            return;
        }

        foreach (var tether in Tethers)
        {
            // Picks the far end of each tether, whichever side this counter is on.
            var counterToMove = tether.originCounter;
            if (this == tether.originCounter)
            {
                counterToMove = tether.connectedCounter;
            }

            LinearlyImpartForceOnCounter(counterToMove);
        }

        // This counter is pulled too, after its partners.
        LinearlyImpartForceOnCounter(this);
    }

    private void LinearlyImpartForceOnCounter(Counter counterToMove)
    {
        // Counters already moving keep their current motion.
        if (counterToMove.IsMoving) { return; }

        counterToMove.EnableMovement();
        // Set after EnableMovement, which resets gravityScale to 1, so the pulled counter falls
        // only weakly.
        counterToMove.rigidBody2D.gravityScale = 0.2f;

        // force vector is in the direction toward the flung counter
        Vector2 forceVector = (mutatorManager.FlingPowerUp.CounterBeingFlung.transform.position - counterToMove.transform.position).normalized * (mutatorManager.FlingPowerUp.CounterBeingFlung.transform.position - counterToMove.transform.position).magnitude;
        // The normalized direction times the magnitude is just the offset itself, so the impulse
        // grows with distance: an offset of (3, 4) gives an impulse of (3, 4).
        counterToMove.rigidBody2D.AddForce(forceVector, ForceMode2D.Impulse);
    }
}
