using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Unity.Netcode;
using UnityEngine.Events;
using MutatorNamespace;

/// <summary>
/// Board power-up that places the player's counter into a gap and ropes it to the counters on its
/// left and right. The spawn chance comes from a UI slider.
/// </summary>
public class BridgeGapMutator : MutatorNamespace.Mutator, MutatorNamespace.IInteractiveMutator, MutatorNamespace.IMutatorSlider
{

    public int PowerUpIndex { get; set; } = 0;

    private const InteractiveTypes interactiveType = InteractiveTypes.BridgeGap;
    public InteractiveTypes InteractiveType { get => InteractiveTypes.BridgeGap; set { } }

    /// <summary>
    /// This starts as a percentage but is replaced by the slider value in Awake.
    /// </summary>
    private float spawnChance = 5f;

    [SerializeField]
    private GameObject bridgeGapPrefab = null;

    [SerializeField]
    private Image crossesBridgeGapImage = null;
    public Image CrossesPowerUpIcon { get => crossesBridgeGapImage; set { } }

    [SerializeField]
    private Image circlesBridgeGapImage= null;
    public Image CirclesPowerUpIcon { get => circlesBridgeGapImage; set { } }

    [SerializeField, Tooltip("The sound to play when the mutator is used.")]
    private AudioClip onUseSound = null;

    [SerializeField, Tooltip("The particle effect to spawn when the mutator is used.")]
    private GameObject onUseParticleEffect = null;
    public GameObject OnUseParticleEffect { get => onUseParticleEffect; set { } }

    [SerializeField]
    private Slider spawnPercentageSlider = null;
    public Slider Slider { get => spawnPercentageSlider; set { } }
    TMPro.TextMeshProUGUI sliderText = null;
    public TMPro.TextMeshProUGUI SliderText { get => sliderText; set { } }
    private string sliderTextSuffix = "%";
    public string SliderTextSuffix { get => sliderTextSuffix; set { } }

    #region Mutator Methods
    public override void ResetMutator()
    {
        if (MatchmakingSystem.IsJoiningClient) return;

        //Destroy the counters
        ClearMutatorCounters();
    }

    public override void OnTurnEnd()
    {
    }
    #endregion

    #region Interactive Mutator Methods

    public bool IsPlacementValid(Cell pressedTile)
    {
        // A side counts as closed when it is the board edge or already holds a counter. Placement
        // needs both sides closed, so a cell in a single-column row always passes.
        if ((pressedTile.Left.cell == null || pressedTile.Left.cell.Counter)
            && (pressedTile.Right.cell == null || pressedTile.Right.cell.Counter))
        {
            return true;
        }

        return false;
    }

    public bool Use(int pressedTile, ref bool placePlayerIdentityCounter)
    {
        if (IsEnabled && IsPlacementValid(gameManager.Cells[pressedTile]))
        {
            // Spawn the player's counter
            gameManager.PlaceCounter(pressedTile);

            // Connects the two left and right bridges together with a rope
            gameManager.Cells[pressedTile].Counter.GetComponent<ITether>().TetherCounter
                (new Counter[] { gameManager.Cells[pressedTile].Left.cell?.Counter, gameManager.Cells[pressedTile].Right.cell?.Counter });

            OnUseEvent?.Invoke(pressedTile);
            
            // Return that this is the last power up being used
            placePlayerIdentityCounter = false;
            return true;
        }
        else
        {
            placePlayerIdentityCounter = false;
            return false;
        }
    }


    public void ToggleTiles()
    {
        if (!gameManager.WhoseTurnIsIt.CanBridge)
            return;

        if (gameManager.WhoseTurnIsIt.SelectedPowerUp != null && gameManager.WhoseTurnIsIt.SelectedPowerUp.InteractiveType != InteractiveTypes.BridgeGap)
            return;

        foreach (Cell cell in gameManager.Cells)
        {
            // This is stricter than IsPlacementValid. The target may be empty or hold a power-up,
            // but each neighbour must be the edge or a counter that is not a power-up.
            if ((!cell.Counter || cell.Counter.CounterType == Counter.CounterTypes.PowerUp) && (cell.Left.cell == null || cell.Left.cell.Counter && cell.Left.cell.Counter.CounterType != Counter.CounterTypes.PowerUp) && (cell.Right.cell == null || cell.Right.cell.Counter && cell.Right.cell.Counter.CounterType != Counter.CounterTypes.PowerUp))
                cell.ToggleTile(true, Color.white);
            else
                cell.ToggleTile(false, Color.grey);
        }
    }

    #endregion
    public override void Enable()
    {
        base.Enable();
    }

    // This is called by the game manager when the mutator is removed by one of the players.
    public override void Disable()
    {
        base.Disable();
        IInteractiveMutator.RemovePowerUpFromPlayers(this, mutatorButton);

        if (MatchmakingSystem.IsJoiningClient) return;

        //Destroy the counters
        ClearMutatorCounters();
    }

    public override bool ShouldSpawn()
    {
        // The slider value is a float compared with an integer roll of 0 to 99. A slider at 0
        // never spawns, and any value over 99 always spawns.
        if (!IsEnabled || Random.Range(0, 100) >= spawnChance)
        {
            return false;
        }

        return true;
    }

    public override void GenerateCounters()
    {
        if (!IsEnabled || MatchmakingSystem.IsJoiningClient)
            return;

        base.GenerateCounters();

        // A board with no empty cell has no room for the power-up, so none is spawned.
        if (System.Array.TrueForAll(gameManager.Cells, cell => cell.Counter))
            return;
        int randomWhiteTileIndex = Random.Range(0, gameManager.Cells.Length);
        // Keep looping until the tile rolled is not already occupied by a counter
        while (gameManager.Cells[randomWhiteTileIndex].Counter)
        {
            randomWhiteTileIndex = Random.Range(0, gameManager.Cells.Length);
        }

        // The chosen cell's button is made pressable so the spawned power-up can be picked.
        gameManager.Cells[randomWhiteTileIndex].GetComponent<Button>().interactable = true;

        // If the location is available, place the bridge gap counter
        Counter counter = Instantiate(bridgeGapPrefab, gameManager.Cells[randomWhiteTileIndex].transform.position + Vector3.back, Quaternion.identity).GetComponent<Counter>();

        if (MatchmakingSystem.IsHostClient)
            counter.GetComponent<NetworkObject>().Spawn(true);

        counter.AssignToTile(randomWhiteTileIndex);
    }

    public void SetSpawnPercentage()
    {
        //Assigns the spawn chance from the slider
        spawnChance = spawnPercentageSlider.value;

        //Rounds the slider value and changes the value which can be read by the players
        sliderText.text = ((int)spawnChance).ToString() + sliderTextSuffix;
    }
    #region Monobehaviours
    protected override void Awake()
    {
        base.Awake();

        spawnChance = spawnPercentageSlider.value;

        // The label is found among the slider's siblings through its parent, so the slider must
        // share a parent with its TextMeshPro text.
        sliderText = spawnPercentageSlider.transform.parent.GetComponentInChildren<TMPro.TextMeshProUGUI>();

        // SetSpawnPercentage needs sliderText, so it has to be found first.
        SetSpawnPercentage();
    }

    protected override void Start()
    {
        base.Start();

        gameManager = GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameManager>();
    }

    protected override void Update()
    {
        base.Update();
    }
    #endregion

    #region Local Methods

    protected override void MutatorUsed(int pressedTile)
    {
        base.MutatorUsed(pressedTile);

        IInteractiveMutator.PlayOnUseSound(gameObject.tag, onUseSound);
    }
    #endregion

    /// <summary>
    /// Rope behaviour for counters. The default methods assume the implementer is a Counter,
    /// because they cast this with "as Counter".
    /// </summary>
    public interface ITether
    {
        // Tether data properties
        bool IsTethered { get; set; }

        bool HeldInPlaceByTethers { get; set; }

        List<Tether> Tethers { get; set; }

        LineRenderer LineRenderer { get; set; }

        Material TetherMaterial { get; set; }

        // Tether methods
        [ClientRpc]
        void CreateTetherClientRpc(int connectedCountersTileIndex);

        [ClientRpc]
        void AddLineRendererComponentClientRpc(int originCountersTileIndex, int connectedCountersTileIndex);

        public void TetherCounter(Counter counterToConnect)
        {
            // Only the host or an offline game makes ropes. Online, the host sends RPCs so that
            // every peer builds the same joint and line.
            if (MatchmakingSystem.IsJoiningClient || counterToConnect == null)
                return;

            Counter originCounter = this as Counter;

            if (!MatchmakingSystem.IsOnline)
            {
                CreateTether(counterToConnect);
                AddLineRendererComponent(originCounter, counterToConnect);
            }
            else if (MatchmakingSystem.IsHostClient)
            {
                CreateTetherClientRpc(counterToConnect.ParentTile.Index);
                // Tile indices are sent instead of counters, because the RPC arguments must be
                // serialisable.
                AddLineRendererComponentClientRpc(originCounter.ParentTile.Index, counterToConnect.ParentTile.Index);
            }
        }

        public void TetherCounter(Counter[] countersToTether)
        {
            if (MatchmakingSystem.IsJoiningClient)
                return;

            // Netcode does not support serializing 2D arrays, so we have to pass in a list 
            // of tethers to iterate through one at a time before drawing the line renderers
            for (int i = 0; i < countersToTether.Length; i++)
            {
                TetherCounter(countersToTether[i]);
            }
        }

        public void CreateTether(Counter connectedCounter)
        {
            Counter originCounter = this as Counter;

            // The null checks also cover an implementer that is not a Counter.
            if (originCounter == null || connectedCounter == null)
                return;

            //Creates a new instance of tether data
            Tether newTether = new Tether(originCounter, connectedCounter, null, 0f, false);

            //Sets the tether's distance to target length from the distance between the two counters
            newTether.targetTetherLength = newTether.DistanceToOrigin;

            //Only tether the counters one time
            if (Tethers.Contains(newTether))
                return;

            //Adds a spring joint between the two counters to secure them in place
            newTether.springJoint = originCounter.gameObject.AddComponent<SpringJoint2D>();

            newTether.springJoint.connectedBody = connectedCounter.GetComponent<Rigidbody2D>();
            // Automatic distance is off, so the rest length stays fixed at the distance measured
            // when the rope was made.
            newTether.springJoint.autoConfigureDistance = false;
            newTether.springJoint.distance = newTether.targetTetherLength;
            newTether.springJoint.dampingRatio = 1f;
            newTether.springJoint.frequency = 0.9f;
            // The break threshold grows with mass and length. For example, mass 1 and length 1.2
            // give (1 + 1.2) × 10 = 22.
            newTether.springJoint.breakForce = (originCounter.GetComponent<Rigidbody2D>().mass + newTether.targetTetherLength) * 10f;
            // Breaking only raises the callback and leaves the joint in place, so that code can
            // decide what happens.
            newTether.springJoint.breakAction = JointBreakAction2D.CallbackOnly;

            //Adds tether data to the origin counter
            Tethers.Add(newTether);
            IsTethered = true;

            //Sends that the tethered counter has joined on the connected counter
            ((ITether)connectedCounter).TetherAdded(newTether);
        }

        // Updates tether data on the passed in tether
        public void TetherAdded(Tether tetherData)
        {
            //Only tether the counters once
            if (Tethers.Contains(tetherData))
                return;

            //Changes which counter is the origin and the connecting counter in the case there is
            //already a tether from the other counter's perspective
            if (LineRenderer && this as Counter == tetherData.connectedCounter)
            {
                tetherData.connectedCounter = tetherData.originCounter;
                tetherData.originCounter = this as Counter;
            }

            Tethers.Add(tetherData);
            IsTethered = true;
        }

        public void AddLineRendererComponent(Counter originCounter, Counter connectedCounter)
        {
            if (!originCounter || !connectedCounter)
                return;

            if (!LineRenderer)
            {
                LineRenderer = originCounter.gameObject.AddComponent<LineRenderer>();

                LineRenderer.positionCount = 0;

                LineRenderer.material = TetherMaterial;

                Color brown = new Color(0.6792f, 0.4182f, 0.1954f);

                LineRenderer.startColor = brown;
                LineRenderer.endColor = brown;

                LineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                LineRenderer.receiveShadows = false;

                LineRenderer.startWidth = 0.04f;
                LineRenderer.endWidth = 0.04f;

                LineRenderer.numCornerVertices = 4;
                LineRenderer.numCapVertices = 4;

                LineRenderer.loop = true;
            }

            // Each rope uses two line points. A second rope on the same renderer makes four.
            LineRenderer.positionCount += 2;

            if (connectedCounter && connectedCounter.IsTethered && connectedCounter.LineRenderer)
            {
                // The matching pair of points is reserved on the partner's renderer too.
                // DrawTethers writes two points for every tether in the list, so the counts must
                // stay in step.
                connectedCounter.LineRenderer.positionCount += 2;
            }
        }

        public void UntetherCounter(Counter connectedCounter)
        {
            //Only untether once
            if (!IsTethered || !connectedCounter || this as Counter == connectedCounter)
                return;

            // Only the first tether that matches is removed, because of the break below.
            for (int i = 0; i < Tethers.Count; i++)
            {
                if (Tethers[i].originCounter == connectedCounter || Tethers[i].connectedCounter == connectedCounter)
                {
                    if (Tethers[i].springJoint)
                    {
                        Object.Destroy(Tethers[i].springJoint);
                    }

                    if (LineRenderer)
                    { 
                        LineRenderer.positionCount -= 2;
                    }

                    // The Tether struct is compared by value, so this removes the first equal
                    // entry.
                    Tethers.Remove(Tethers[i]);
                    break;
                }
            }

            // The line is redrawn straight away, so the removed rope does not stay on screen.
            DrawTethers();

            if (Tethers.Count == 0)
            {
                IsTethered = false;
            }
        }

        //Called at the end of every turn
        public void UntetherAllCounters()
        {
            if (!IsTethered)
                return;

            // Each step removes the entry at i on both sides. When the count drops, i is stepped
            // back so the entry that moved into this slot is read next; an entry that stays (its
            // partner already gone) is passed over.
            int initialTethersCount = Tethers.Count;

            //Untethers all counters
            for (int i = 0; i < Tethers.Count; i++)
            {
                if (this as Counter == Tethers[i].originCounter)
                {
                    ((ITether)Tethers[i].connectedCounter).UntetherCounter(this as Counter);
                    UntetherCounter(Tethers[i].connectedCounter);
                }
                else if (this as Counter == Tethers[i].connectedCounter)
                {
                    ((ITether)Tethers[i].originCounter).UntetherCounter(this as Counter);
                    UntetherCounter(Tethers[i].originCounter);
                }

                if (initialTethersCount > Tethers.Count)
                    i--;
                initialTethersCount = Tethers.Count;
            }

            DrawTethers();
            IsTethered = false;
        }

        //Called when power-ups are moved
        public void EnableMovementForAllTetheredCounters()
        {
            if (!IsTethered || Tethers.Count == 0 || MatchmakingSystem.IsJoiningClient) return;

            //Enables movement for all counters connected by tethers
            for (int i = 0; i < Tethers.Count; i++)
            {
                Tethers[i].originCounter.EnableMovement();
                Tethers[i].connectedCounter.EnableMovement();
            }
        }

        /*
         * Determines if the counter should be held in place due to being tethered from above and unable to fall down
         * 
         * Has a set of conditions that need to be met in order to return true and hold the counter(s) in place
         * 
         * Tether is under the specified limit threshold for length for their respective angle above or leaning towards the bottom of the bridge
         * Counter(s) are connected together by tethers
         * 
         * Conditions for each, and for both are follows:
         * 1) The tether length is under a length threshold (can change threshold depending on angle direction, based on a lerp)
         * 2) If the counter(s) are connected by tethers (Cannot fall until untethered)
         * 3) If the counter(s) are not encaged on both sides, such as both above and below (Cannot fall until there is space below)
         * 4) If both must be true of two tethers connected with access to the same cell (there is two sets of tethers holding this up)
         * 
        */
        public bool ShouldFall()
        {
            Counter counter = this as Counter;

            // Only the host or an offline game decides about falling. A counter that is
            // untethered, already moving, ignoring gravity or not on a tile is never held by
            // ropes.
            if (MatchmakingSystem.IsJoiningClient || !IsTethered || Tethers.Count == 0 || counter == null || counter.IsMoving || !counter.UseGravity() || !counter.ParentTile)
            {
                HeldInPlaceByTethers = false;
                return false;
            }

            // On the bottom row there is nowhere to fall.
            if (counter.ParentTile.Down.cell == null)
            {
                HeldInPlaceByTethers = false;
                return false;
            }

            bool shouldFall = true;
            int anchoredTethers = 0;
            Counter counterBelow = counter.ParentTile?.Down.cell?.Counter;
            bool downCounterIsConnected = false;

            // Each call starts the held state from false and rebuilds it, and tethered partners
            // read this flag.
            HeldInPlaceByTethers = false;

            //For each tether connected to this counter, check all the conditions listed above
            for (int i = 0; i < Tethers.Count; i++)
            {
                Vector2 tetherDirection = Tethers[i].DirectionToOrigin;
                bool heldInPlace = false;

                //Inverts the direction and the counter to check if it is connected in the event
                //In the event the tether is connected from the connected side of the tether
                if (counter == Tethers[i].connectedCounter)
                {
                    tetherDirection = -Tethers[i].DirectionToOrigin;
                    heldInPlace = Tethers[i].originCounter.GetComponent<ITether>().HeldInPlaceByTethers;

                    if (counterBelow && counterBelow == Tethers[i].originCounter)
                    {                         
                        downCounterIsConnected = true;
                    }
                }
                else
                {
                    heldInPlace = Tethers[i].connectedCounter.GetComponent<ITether>().HeldInPlaceByTethers;

                    if (counterBelow && counterBelow == Tethers[i].connectedCounter)
                    {
                        downCounterIsConnected = true;
                    }
                }

                // This is rounded to one decimal so that near-vertical ropes compare exactly to 1
                // or -1. A value of 0.96 becomes 1.0.
                float dotProduct = RoundedDotProduct(tetherDirection, Vector2.up, 1);
                bool onTop = false;

                // A negative value means the rope runs downward from this counter's side, and
                // onTop treats that as being above its partner.
                if (dotProduct < 0)
                {
                    onTop = true;
                }

                float dotProductRight = Vector2.Dot(tetherDirection, Vector2.right);
                bool connectionRight = false;
                bool connectionLeft = false;

                if (dotProductRight < 0)
                {
                    connectionRight = true;
                }
                else
                {
                    connectionLeft = true;
                }

                // A rope pointing straight up holds the counter only within its stretch allowance.
                // A rope pointing straight down holds it only if the partner is itself held.
                bool isStraightDown = dotProduct == 1 && !TetherSurpassedTargetLength(Tethers[i]);
                bool isStraightUpLeaningDown = (dotProduct == -1 && !TetherSurpassedTargetLength(Tethers[i])) && heldInPlace;

                // A sideways or downward rope holds the counter when the neighbour on that side,
                // at the counter's last tile, is the edge or occupied.
                if (isStraightDown || isStraightUpLeaningDown || (dotProduct <= 0 && ((onTop && connectionRight && (counter.MostRecentParentTile.Right.cell == null || counter.MostRecentParentTile.Right.cell.Counter))
                    || (onTop && connectionLeft && (counter.MostRecentParentTile.Left.cell == null || counter.MostRecentParentTile.Left.cell.Counter)))))
                {
                    // A tether that is not hanging straight from above holds this counter in place
                    if (dotProduct != 1)
                    {
                        HeldInPlaceByTethers = true;
                    }
                    else
                    {
                        HeldInPlaceByTethers = false;
                    }

                    shouldFall = false;

                    Tether tetherData = Tethers[i];
                    tetherData.anchored = true;
                    // Tether is a struct, so the changed copy has to be written back into the
                    // list.
                    Tethers[i] = tetherData;
                }
                else
                {
                    shouldFall = true;

                    Tether tetherData = Tethers[i];
                    tetherData.anchored = false;
                    Tethers[i] = tetherData;
                }

                // Any overstretched rope on this counter marks a right-side rope as anchored.
                if (dotProductRight < 0 && TetherSurpassedTargetLengthAll())
                {
                    Tether tetherData = Tethers[i];
                    tetherData.anchored = true;
                    Tethers[i] = tetherData;
                }

                if (Tethers[i].anchored)
                {
                    anchoredTethers++;
                }

                // Two anchored ropes hold the counter whatever the earlier ropes decided.
                if (anchoredTethers >= 2)
                {
                    HeldInPlaceByTethers = true;
                    shouldFall = false;
                }
            }

            // A counter below also stops the fall, unless it is not roped and this counter would
            // squash it, or it is roped and still moving.
            if (HeldInPlaceByTethers || (counterBelow && (!downCounterIsConnected && !counter.ShouldSquashCounterBelow() || downCounterIsConnected && !counterBelow.IsMoving)))
            {
                return false;
            }
            else if (shouldFall)
            {
                HeldInPlaceByTethers = false;

                //Releases all anchored tethers from one ends of tethers on this counter
                ReleaseAllTethers();
            }

            return shouldFall;
        }

        public bool TetherSurpassedTargetLength(Tether tether)
        {
            if (MatchmakingSystem.IsJoiningClient || !tether.originCounter || !tether.connectedCounter)
                return false;

            Vector2 direction = tether.DirectionToOrigin;

            if (this as Counter == tether.connectedCounter)
            {
                direction = -tether.DirectionToOrigin;
            }

            float value = RoundedDotProduct(direction, Vector2.down, 1);

            // Remaps the value from -1 to 1 to a value from 0 to 1
            value = (value + 1 + 0.44f) * 0.5f;

            value = Mathf.Clamp01(value);

            // The threshold marked against the closer the tether is to the ground
            float maxThreshold = 1.6f;

            // Uses the value to lerp between the initial target distance
            // and the closest point when directly below the tether
            float targetTetherDistance = Mathf.Lerp(tether.targetTetherLength, tether.targetTetherLength * maxThreshold, value);

            // Surpasses target tether length
            if (tether.DistanceToOrigin > targetTetherDistance)
            {
                return true;
            }

            return false;
        }

        public bool TetherSurpassedTargetLengthAll()
        {
            if (MatchmakingSystem.IsJoiningClient || !IsTethered || Tethers.Count == 0)
                return false;

            foreach (Tether tether in Tethers)
            {
                if (TetherSurpassedTargetLength(tether))
                {
                    return true;
                }
            }

            return false;
        }

        //Updates line renderer when tethers are drawn or immediatly removed
        public void DrawTethers()
        {
            //If there are no tethers to be drawn, or there is nowhere to take the data from, remove all line render positions
            if (!IsTethered || !LineRenderer || Tethers.Count == 0)
            {
                if (LineRenderer)
                {
                    LineRenderer.positionCount = 0;
                }

                return;
            }

            //Draws tethers using data provided
            for (int i = 0, j = 0; i < Tethers.Count; i++, j++)
            {
                LineRenderer.SetPosition(j++, Tethers[i].connectedCounter.transform.position + Vector3.back);
                LineRenderer.SetPosition(j, Tethers[i].originCounter.transform.position + Vector3.back);
            }
        }

        private void ReleaseAllTethers()
        {
            if (MatchmakingSystem.IsJoiningClient || !IsTethered)
                return;

            Counter counterToBeReleased = this as Counter;

            //Resets anchored status
            for (int i = 0; i < Tethers.Count; i++)
            { 
                if (!Tethers[i].anchored)
                    continue;

                // Only the partner's copy is un-anchored. This counter's own entries keep their
                // anchored flag.
                if (Tethers[i].originCounter != counterToBeReleased)
                {
                    for (int j = 0; j < Tethers[i].originCounter.Tethers.Count; j++)
                    {
                        if (Tethers[i].originCounter.Tethers[j].connectedCounter == counterToBeReleased)
                        {
                            Tether tetherData = Tethers[i].originCounter.Tethers[j];
                            tetherData.anchored = false;
                            Tethers[i].originCounter.Tethers[j] = tetherData;
                        }
                    }
                }
                else if (Tethers[i].connectedCounter != counterToBeReleased)
                {
                    for (int k = 0; k < Tethers[i].connectedCounter.Tethers.Count; k++)
                    {
                        if (Tethers[i].connectedCounter.Tethers[k].originCounter == counterToBeReleased)
                        {
                            Tether tetherData = Tethers[i].connectedCounter.Tethers[k];
                            tetherData.anchored = false;
                            Tethers[i].connectedCounter.Tethers[k] = tetherData;
                        }
                    }
                }
            }
        }

        private float RoundedDotProduct(Vector2 directionOne, Vector2 directionTwo, int decimalFigures)
        {
            float dotProduct = Vector2.Dot(directionOne, directionTwo);
            return (float)System.Math.Round(dotProduct, decimalFigures, System.MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// This is a value type. Copies in each counter's list are separate, so changing one end's
        /// entry does not change the other end's entry.
        /// </summary>
        public struct Tether
        {
            public Counter originCounter;
            public Counter connectedCounter;
            public SpringJoint2D springJoint;

            public float targetTetherLength;
            
            public bool anchored;

            /// <summary>
            /// This points from the connected counter toward the origin. It fails if either counter
            /// has been destroyed.
            /// </summary>
            public Vector2 DirectionToOrigin { get => (originCounter.transform.position - connectedCounter.transform.position).normalized;
                private set { } }

            public float DistanceToOrigin { get => Vector2.Distance(originCounter.transform.position, connectedCounter.transform.position);
                private set { } }

            public Tether(Counter originCounter, Counter connectedCounter, SpringJoint2D springJoint, float targetTetherLength, bool anchored)
            {
                this.originCounter = originCounter;
                this.connectedCounter = connectedCounter;
                this.springJoint = springJoint;
                this.targetTetherLength = targetTetherLength;
                this.anchored = anchored;
            }
        }
    }
}
