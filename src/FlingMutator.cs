using UnityEngine;
using UnityEngine.UI;
using Unity.Netcode;
using Unity.Services.Lobbies.Models;
using MutatorNamespace;
using System;

/// <summary>
/// Power-up that launches the counter on a chosen cell with a physics impulse. Strength and
/// direction come from where the mouse is relative to that cell.
/// </summary>
public class FlingMutator : Mutator, IInteractiveMutator
{
    [SerializeField]
    [Range(0, 100)]
    int spawnChance = 5;

    public bool FlingInProgress { get; private set; } = false;
    float flingForce = 0f;
    [SerializeField, Tooltip("Number of times to multiply the fling force. Default value is 20.")]
    private int flingForceMultiplier = 20;
    Vector2 flingDirection = Vector2.zero;
    public Counter CounterBeingFlung { get; private set; } = null;

    bool hasFlingSpawned = false;
    FlingCounter flingCounter = null;

    [SerializeField]
    GameObject flingCounterPrefab = null;

    [SerializeField]
    Image crossesFlingImage = null, circlesFlingImage = null;
    [SerializeField, Tooltip("The sound to play when the mutator is used.")]
    AudioClip onUseSound = null;
    [SerializeField, Tooltip("The particle effect to spawn when the mutator is used.")]
    GameObject onUseParticleEffect = null;

    #region Accesors and Mutators
    /// <summary>
    /// Power up icon for the crosses player to show a selected state.
    /// </summary>
    public Image CrossesPowerUpIcon { get => crossesFlingImage; set { } }

    /// <summary>
    /// Power up icon for the circles player to show a selected state.
    /// </summary>
    public Image CirclesPowerUpIcon { get => circlesFlingImage; set { } }

    /// <summary>
    /// The particle effect to spawn when the mutator is used.
    /// </summary>
    public GameObject OnUseParticleEffect { get => onUseParticleEffect; set { } }

    /// <summary>
    /// The index of the power up from an array of power up. Used to communicate the selection between clients.
    /// </summary>
    public int PowerUpIndex { get; set; } = 2;

    #endregion

    public override void ResetMutator()
    {
        // Joining clients keep their state as is. Only the host or a local game clears fling state
        // and destroys the spawned counter.
        if (MatchmakingSystem.IsJoiningClient) return;

        CounterBeingFlung = null;
        FlingInProgress = false;
        ClearMutatorCounters();
        if (flingCounter)
        {
            Destroy(flingCounter.gameObject);
            flingCounter = null;
        }
        hasFlingSpawned = false;
    }

    public override void OnTurnEnd()
    {
        
    }

    public override void Enable()
    {
        base.Enable();
    }

    public override void Disable()
    {
        base.Disable();
        // This runs before the joining-client return, so every client removes the power-up. Only
        // the counter cleanup is limited to the host side.
        IInteractiveMutator.RemovePowerUpFromPlayers(this, mutatorButton);
        if (MatchmakingSystem.IsJoiningClient) return;

        ClearMutatorCounters();
    }

    #region IInteractiveMutator members

    private const Mutator.InteractiveTypes interactiveType = Mutator.InteractiveTypes.Fling;
    public Mutator.InteractiveTypes InteractiveType { get => interactiveType; set { } }

    public bool IsPlacementValid(Cell pressedTile)
    {
        if (pressedTile.Counter)
        {
            return true;
        }
        else return false;
    }

    public bool Use(int pressedTile, ref bool placePlayerIdentityCounter)
    {
        // A fling never places the player's own counter, even when the use is refused.
        placePlayerIdentityCounter = false;

        if (IsEnabled && IsPlacementValid(gameManager.Cells[pressedTile]))
        {
            HandleFling(pressedTile);
            OnUseEvent?.Invoke(pressedTile);
            return true;
        }
        else return false;
    }

    public void ToggleTiles()
    {
        // && binds tighter than ||. So this returns when the player cannot fling, or when a
        // different power-up is selected. With no selection the tiles are still toggled.
        if (!gameManager.WhoseTurnIsIt.CanFling || gameManager.WhoseTurnIsIt.SelectedPowerUp != null && gameManager.WhoseTurnIsIt.SelectedPowerUp.InteractiveType != Mutator.InteractiveTypes.Fling) return;

        foreach (Cell cell in gameManager.Cells)
        {
            if (!cell.Counter)
            {
                cell.ToggleTile(false, Color.grey);
                continue;
            }

            cell.ToggleTile(true, Color.white);
        }
    }

    public override bool ShouldSpawn()
    {
        // Random.Range(int, int) excludes the maximum, so it returns 0 to 99. A spawnChance of 5
        // passes on 5 of 100 values; 0 never passes and 100 always passes.
        if (!IsEnabled || UnityEngine.Random.Range(0, 100) >= spawnChance) return false;

        return true;
    }

    /// <summary>
    /// Spawns a counter of this mutator at a random cell. Requires enabled mutator and host client.
    /// </summary>
    public override void GenerateCounters()
    {
        if (!IsEnabled || MatchmakingSystem.IsJoiningClient) return;

        base.GenerateCounters();

        // Without this guard, a full board would keep the retry loop below running forever.
        if (System.Array.TrueForAll(gameManager.Cells, cell => cell.Counter)) return;
        int cellIndex = UnityEngine.Random.Range(0, gameManager.Cells.Length);
        while (gameManager.Cells[cellIndex].Counter)
        {
            cellIndex = UnityEngine.Random.Range(0, gameManager.Cells.Length);
        }

        // Vector3.back offsets the counter one unit along -z from the cell position.
        flingCounter = Instantiate(flingCounterPrefab, gameManager.Cells[cellIndex].transform.position + Vector3.back, Quaternion.identity).GetComponent<FlingCounter>();
        hasFlingSpawned = true;
        // Only a host spawns it on the network. In a local game it stays a plain scene object.
        if (MatchmakingSystem.IsHostClient)
        {
            flingCounter.GetComponent<NetworkObject>().Spawn(true);
        }
        flingCounter.AssignToTile(cellIndex);
    }

    public void StopFlinging()
    {
        CounterBeingFlung = null;
        FlingInProgress = false;
    }

    public void FlingCounterDestroyed()
    {
        CounterBeingFlung = null;
        FlingInProgress = false;
        hasFlingSpawned = false;
    }

    /// <summary>
    /// Sets the fling direction and force depending on the mouse position relative to the cell.
    /// </summary>
    public void GetFlingVariables(int pressedTile)
    {
        Vector2 tilePosition = gameManager.Cells[pressedTile].transform.position;
        Vector2 mouseClick = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        // The direction points from the click toward the tile, so the counter is pushed away from
        // the mouse. Example: tile (0,0) and click (1,0) give direction (-1,0) and force 1 * 20 =
        // 20.
        flingDirection = (tilePosition - mouseClick).normalized;
        flingForce = Vector2.Distance(tilePosition, mouseClick) * flingForceMultiplier;
    }

    #endregion

    protected override void Awake()
    {
        base.Awake();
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

    protected override void MutatorUsed(int pressedTile)
    {
        base.MutatorUsed(pressedTile);
        IInteractiveMutator.PlayOnUseSound(gameObject.tag, onUseSound);
    }

    /// <summary>
    /// Routes the fling process depending on if the client is host or not, and if it was their turn or not.
    /// </summary>
    /// <param name="pressedTile">The variable from the event.</param>
    void HandleFling(int pressedTile)
    {
        // When it is not the chosen player's turn, the other client reads its own mouse. It then
        // sends the values back through SendVariablesAndFlingServerRpc.
        if (MatchmakingSystem.IsHostClient && gameManager.WhoseTurnIsIt != gameManager.ChosenPlayer)
        {
            FlingNonHostClientRpc(pressedTile);
        }
        else
        {
            GetFlingVariables(pressedTile);
            Fling(pressedTile, flingForce, flingDirection);
        }
    }

    /// <summary>
    /// Performs the fling on the counter at a specific cell index.
    /// </summary>
    /// <param name="pressedTile">The cell index to fling what's on it.</param>
    /// <param name="flingForce">The fling force.</param>
    /// <param name="flingDirection">The fling direction.</param>
    void Fling(int pressedTile, float flingForce, Vector2 flingDirection)
    {
        gameManager.Cells[pressedTile].Counter.EnableMovement();

        CounterBeingFlung = gameManager.Cells[pressedTile].Counter;
        Rigidbody2D rigidbody = CounterBeingFlung.GetComponent<Rigidbody2D>();
        rigidbody.gravityScale = 1f;
        // Scaling by mass makes the velocity change equal force times direction for any mass.
        // Example: force 20 and mass 2 give an impulse of 40 and a speed change of 20.
        rigidbody.AddForce(flingDirection * flingForce * rigidbody.mass, ForceMode2D.Impulse);
        FlingInProgress = true;
        CounterBeingFlung.Flung();

        // Cleared so that the zero check in FlingNonHostClientRpc reads fresh values next time.
        this.flingForce = 0f;
        this.flingDirection = Vector2.zero;
    }

    /// <summary>
    /// Fling from an non-host client to the server.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    void SendVariablesAndFlingServerRpc(int pressedTile, float flingForce, Vector2 flingDirection)
    {
        // Any client may call this, so the index, the presence of a counter, and finite
        // non-negative values are checked before anything moves.
        if (pressedTile < 0 || pressedTile >= gameManager.Cells.Length || !gameManager.Cells[pressedTile].Counter) return;
        if (!IsFiniteValue(flingForce) || flingForce < 0f) return;
        if (!IsFiniteValue(flingDirection.x) || !IsFiniteValue(flingDirection.y)) return;

        // Re-normalised so only flingForce sets the strength, whatever length the sent vector had.
        Fling(pressedTile, flingForce, flingDirection.normalized);
    }

    private static bool IsFiniteValue(float value)
    {
        return !float.IsNaN(value) && !float.IsInfinity(value);
    }

    /// <summary>
    /// Sends the host's version of a fling to an non-host client.
    /// </summary>
    [ClientRpc]
    void FlingNonHostClientRpc(int pressedTile)
    {
        // The host already chose this route, so only the non-host client answers.
        if (MatchmakingSystem.IsHostClient) return;

        // Values that are already set are sent as they are. Otherwise they are read from this
        // client's mouse.
        if (flingForce == 0 && flingDirection == Vector2.zero)
        {
            GetFlingVariables(pressedTile);
        }
        SendVariablesAndFlingServerRpc(pressedTile, flingForce, flingDirection);
        // Cleared after sending so the next fling starts from zero.
        flingForce = 0f;
        flingDirection = Vector2.zero;
    }

    /// <summary>
    /// Interface for counters that can be flung.
    /// </summary>
    public interface IFlingable
    {
        void Flung();
    }
}
