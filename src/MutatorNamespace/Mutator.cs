using TMPro;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MutatorNamespace
{
    /// <summary>
    /// The base class for all Mutators.
    /// Mainly used to define common functionality and variables, as well as define required methods.
    /// </summary>
    public abstract class Mutator : NetworkBehaviour
    {
        #region Variables
        #region Public Get/Set Variables
        /// <summary>
        /// Used to check if the mutator is enabled.
        /// </summary>
        public bool IsEnabled { get => isEnabled; protected set => isEnabled = value; }
        /// <summary>
        /// The name of the mutator.
        /// </summary>
        public string Name { get => mutatorName; protected set => mutatorName = value; }
        /// <summary>
        /// The icon of the mutator.
        /// </summary>
        public Sprite Icon { get => icon; protected set => icon = value; }

        /// <summary>
        /// An Event that activate when a tile has been pressed with this mutator.
        /// Sends one integer to all listeners: The index of the pressed tile.
        /// </summary>
        public UnityEvent<int> OnUseEvent { get; set; } = new UnityEvent<int>();
        #endregion Public Getter-Setters

        #region Protected/Private Variables
        #region Inspector Variables
        /// <summary>
        /// The name of the tag applied to the counters that are spawned by this mutator.
        /// Leave empty if it's not applicable.
        /// </summary>
        [Tooltip("The name of the tag applied to the counters that are spawned by this mutator. Leave empty if it's not applicable.")]
        [SerializeField] protected string counterTag = null;
        [SerializeField] protected Button mutatorButton = null;
        [SerializeField] protected Sprite icon = null;
        [SerializeField] protected Sprite tileSprite = null;
        [SerializeField] protected Sprite tickSprite = null;
        #endregion Inspector Variables

        protected bool isEnabled = false;
        /// <summary>
        /// The name of the mutator.
        /// </summary>
        [Tooltip("The name of the mutator.")]
        [SerializeField] protected string mutatorName = null;
        protected GameManager gameManager = null;
        protected MutatorManager mutatorManager = null;
        #endregion Protected/Private Variables
        #endregion Variables

        #region Functions
        public abstract void ResetMutator();
        public abstract void OnTurnEnd();

        public virtual void Enable()
        {
            IsEnabled = true;

            // The button shows the tick sprite while enabled and the plain tile sprite while
            // disabled, so the button must be assigned in the inspector.
            mutatorButton.image.sprite = tickSprite;
        }
        public virtual void Disable()
        {
            IsEnabled = false;

            mutatorButton.image.sprite = tileSprite;
        }

        /// <summary>
        /// Used to decide whether this mutator should be spawned at all.
        /// Intended for mutators with intense spawning (chances, etc) requirements.
        /// </summary>
        /// <returns>True if the mutator should spawn. False if it shouldn't.</returns>
        public virtual bool ShouldSpawn()
        {
            // The base default is to spawn; a mutator with spawning requirements overrides this.
            return true;
        }

        /// <summary>
        /// A method that generate and spawn the counters owned by this mutator.
        /// Intended to be called once per Mutator, when a game starts.
        /// </summary>
        public virtual void GenerateCounters() { }

        /// <summary>
        /// Removes all spawned counters that are proper to this mutator.
        /// Intended to be called when a new game starts.
        /// </summary>
        public virtual void ClearMutatorCounters()
        {
            // Only the host or an offline game removes counters; a joining client skips this so
            // the board change comes from the host side.
            if (MatchmakingSystem.IsJoiningClient)
                return;
            foreach (Cell cell in gameManager.Cells)
            {
                // Cells without a counter are skipped, and only counters carrying this mutator's
                // tag are destroyed, so player pieces and other mutators' counters stay.
                if (cell.Counter && cell.Counter.CompareTag(counterTag))
                {
                    Destroy(cell.Counter.gameObject);
                }
            }
            // Tile states are refreshed once after the loop so the board reflects every removed
            // counter together.
            gameManager.UpdateTileStates();
        }

        /// <summary>
        /// A convenience method that regenerates a mutators counter by first calling <see cref="ClearMutatorCounters"/>
        /// and then calling <see cref="GenerateCounters"/>. Intended to be called when new tiles may be generated.
        /// Call this only if a mutator needs to regenerate it's counters after the game has already started
        /// ( like algorithmically generated mazes ), and call <see cref="GenerateCounters"/> if it just needs to be generated once.
        /// </summary> 
        public virtual void RegenerateCounters()
        {
            // Clearing must come first; generating first would let the clear step destroy the
            // newly spawned counters that share this tag.
            ClearMutatorCounters();
            GenerateCounters();
        }

        /// <summary>
        /// Used to toggle this mutator between enabled and disabled.
        /// Handles syncing with online partners (if needed).
        /// </summary>
        public void OnToggleActiveState()
        {
            // If not online, just toggle this mutator.
            if (!MatchmakingSystem.IsOnline)
            {
                ToggleActiveState();
                return;
            }

            // If host, send toggle to joining clients to sync.
            if (MatchmakingSystem.IsHostClient)
            {
                // The host does not toggle directly: the client RPC also runs on the host, so
                // toggling here as well would flip the state twice and leave it unchanged.
                ToggleActiveStateClientRpc();
            }
            // If joining client, send toggle to host for sync.
            else if (MatchmakingSystem.IsJoiningClient)
            {
                // A joining client asks the host, which then broadcasts to everyone including this
                // client, so each side toggles exactly once.
                ToggleActiveStateServerRpc();
            }
        }

        protected virtual void Awake()
        {
            // Subscribed in Awake so the listener is in place before any use event is raised,
            // including one raised during another object's Start.
            OnUseEvent.AddListener(MutatorUsed);
        }

        protected virtual void Start()
        {
            // Both managers are looked up by tag and must exist in the scene when Start runs,
            // otherwise GetComponent is called on null and throws.
            gameManager = GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameManager>();
            mutatorManager = GameObject.FindGameObjectWithTag("Mutator Manager").GetComponent<MutatorManager>();
        }
        protected virtual void Update() { }

        /// <summary>
        /// Logic for toggling this mutator between enabled and disabled.
        /// Does not deal with syncing with online opponents - should only be done locally.
        /// </summary>
        protected virtual void ToggleActiveState()
        {
            if (!isEnabled)
                Enable();
            else
                Disable();
        }

        #region RPCs
        /// <summary>
        /// Ownership is not required so a joining client that does not own this object can still
        /// request the toggle.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        protected void ToggleActiveStateServerRpc()
        {
            ToggleActiveStateClientRpc();
        }

        [ClientRpc]
        protected void ToggleActiveStateClientRpc()
        {
            ToggleActiveState();
        }

        protected virtual void MutatorUsed(int pressedTile)
        {
            if (MatchmakingSystem.IsHostClient)
            {
                // Only the host forwards the use, so each press reaches the other side once
                // instead of bouncing back and forth.
                MutatorUsedNonHostClientRpc(pressedTile);
            }

            // Runs on every side that handled the use, so each board refreshes its tile states
            // after the change.
            gameManager.UpdateTileStates();
        }

        [ClientRpc]
        protected void MutatorUsedNonHostClientRpc(int pressedTile)
        {
            // The host already ran MutatorUsed before sending this RPC, and client RPCs also run
            // on the host, so it returns here to avoid handling the press twice.
            if (MatchmakingSystem.IsHostClient)
            {
                return;
            }

            MutatorUsed(pressedTile);
        }
        #endregion RPCs
        #endregion Functions

        #region Nested Types
        /// <summary>
        /// A enum that is used for handling the order of things
        /// that need some kind of order (like for UI)
        /// </summary>
        public enum InteractiveTypes
        {
            BridgeGap = 0,
            Bomb,
            Fling,
            /// <summary>
            /// Count is not a real type; it equals the number of entries before it, three here, and
            /// must stay last.
            /// </summary>
            Count
        }
        #endregion Nested Types
    }
}
