using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Unity.Netcode;
using MutatorNamespace;


/// <summary>
/// Board power-up that, when used, destroys every counter in a plus shape of five cells centred on
/// the pressed tile. Only the host or an offline game creates or clears its counter.
/// </summary>
public class BombMutator : MutatorNamespace.Mutator, MutatorNamespace.IInteractiveMutator
{
    // Used to identify this mutator's index when using it.
    public int PowerUpIndex { get; set; } = 1;

    private const InteractiveTypes interactiveType = InteractiveTypes.Bomb;
    public InteractiveTypes InteractiveType { get => InteractiveTypes.Bomb; set { } }

    [SerializeField]
    [Range(0, 100)]
    private int spawnChance = 5;
 
    private Counter bombCounter = null;

    [SerializeField]
    private GameObject bombCounterPrefab = null;

    [SerializeField]
    private Image crossesBombImage = null;
    public Image CrossesPowerUpIcon { get => crossesBombImage; set { } }

    [SerializeField]
    private Image circlesBombImage = null;
    public Image CirclesPowerUpIcon { get => circlesBombImage; set { } }

    [SerializeField, Tooltip("The sound to play when the mutator is used.")]
    private AudioClip onUseSound = null;

    [SerializeField, Tooltip("The particle effect to spawn when the mutator is used.")]
    private GameObject onUseParticleEffect = null;
    public GameObject OnUseParticleEffect { get => onUseParticleEffect; set { } }
    #region Mutator Methods
    public override void ResetMutator()
    {
        // A joining client never owns mutator counters, so it leaves cleanup to the host.
        if (MatchmakingSystem.IsJoiningClient) return;

        //Destroy the counter, as well as those when used
        ClearMutatorCounters();

        // The Unity null check also catches a counter that has already been destroyed, and
        // clearing the field stops a later reset from destroying it a second time.
        if (bombCounter)
        {
            Destroy(bombCounter.gameObject);
            bombCounter = null;
        }
    }

    public override void OnTurnEnd()
    {
    }

    public override void Enable()
    {
        base.Enable();
    }

    // This is called by the game manager when the mutator is removed by one of the players.
    // Each child class has to implement how this mutator changes the cells once the mutator is removed.
    public override void Disable()
    {
        base.Disable();
        // The power-up is taken away from both players on every machine, before the host-only
        // early return below.
        IInteractiveMutator.RemovePowerUpFromPlayers(this, mutatorButton);

        if (MatchmakingSystem.IsJoiningClient) return;

        //Destroy the counter, as well as those when used
        ClearMutatorCounters();
    }
    #endregion

    #region Interactive Mutator Methods
    public bool IsPlacementValid(Cell pressedTile)
    {
        return true;
    }

    public bool Use(int pressedTile, ref bool placePlayerIdentityCounter)
    {
        // A bomb never leaves a player counter behind, whether or not it was used.
        placePlayerIdentityCounter = false;

        if (IsEnabled && IsPlacementValid(gameManager.Cells[pressedTile]))
        {
            // Destroys counters in a cross pattern around the pressed tile
            DestroyCounters(pressedTile);

            OnUseEvent?.Invoke(pressedTile);

            return true;
        }
        else
        {
            return false;
        }
    }


    public void ToggleTiles()
    {
        // Players who cannot bomb see no change, and a different selected power-up also leaves the
        // tiles alone.
        if (!gameManager.WhoseTurnIsIt.CanBomb)
            return;

        if (gameManager.WhoseTurnIsIt.SelectedPowerUp != null && gameManager.WhoseTurnIsIt.SelectedPowerUp.InteractiveType != InteractiveTypes.Bomb)
            return;

        foreach (Cell cell in gameManager.Cells)
        {
            // Every tile becomes pressable, because IsPlacementValid accepts any cell.
            cell.ToggleTile(true, Color.white);
        }
    }

    #endregion
    public override bool ShouldSpawn()
    {
        // The range gives 0 to 99, so the check passes on rolls below spawnChance: with 5 that is 5
        // rolls out of 100, and a chance of 0 never spawns.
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

        // A board with no empty cell has no room for the bomb, so none is spawned.
        if (System.Array.TrueForAll(gameManager.Cells, cell => cell.Counter))
            return;
        int randomWhiteTileIndex = Random.Range(0, gameManager.Cells.Length);
        // Keep looping until the tile rolled is not already occupied by a counter
        while (gameManager.Cells[randomWhiteTileIndex].Counter)
        {
            randomWhiteTileIndex = Random.Range(0, gameManager.Cells.Length);
        }

        // If the location is available, place the bomb
        bombCounter = Instantiate(bombCounterPrefab, gameManager.Cells[randomWhiteTileIndex].transform.position + Vector3.back, Quaternion.identity).GetComponent<Counter>();

        // Only the host spawns the network object, so clients receive it through replication
        // instead of creating a copy.
        if (MatchmakingSystem.IsHostClient)
            bombCounter.GetComponent<NetworkObject>().Spawn(true);

        // The counter is spawned before it is assigned to its tile.
        bombCounter.AssignToTile(randomWhiteTileIndex);
    }

    #region Monobehaviours
    protected override void Awake()
    {
        base.Awake();

        // Resets the power-ups icons on startup
        crossesBombImage.color = Color.black;
        circlesBombImage.color = Color.black;
    }

    protected override void Start()
    {
        base.Start();

        // Sets the game manager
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

        Instantiate(OnUseParticleEffect, gameManager.Cells[pressedTile].transform.position + Vector3.back, Quaternion.identity);

        IInteractiveMutator.PlayOnUseSound(gameObject.tag, onUseSound);
    }

    private void DestroyCounters(int centralTileIndex)
    {
        // A neighbour can be null at the edge of the board. Those entries are skipped below, so a
        // corner press clears only three cells.
        List<Cell> cells = new List<Cell>
        {
            gameManager.Cells[centralTileIndex],
            gameManager.Cells[centralTileIndex].Up.cell,
            gameManager.Cells[centralTileIndex].Left.cell,
            gameManager.Cells[centralTileIndex].Down.cell,
            gameManager.Cells[centralTileIndex].Right.cell
        };

        foreach (Cell cell in cells)
        {
            if (cell == null || !cell.Counter)
                continue;

            Destroy(cell.Counter.gameObject);
        }
    }
    #endregion
}
