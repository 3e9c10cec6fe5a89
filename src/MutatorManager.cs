using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Central part for mutators and power-ups.
/// </summary>
public class MutatorManager : MonoBehaviour
{
    [SerializeField, Tooltip("The parent game-object that contains all the mutator options.")]
    GridLayoutGroup mutatorList = null;

    float minimumScrollHeight = 0f, maximumScrollHeight = 0f;
    Scrollbar mutatorScrollbar = null;

    GameManager gameManager = null;

    public FloatingBlocksMutator FloatingBlocksMutator { get; private set; } = null;
    public BridgeGapMutator BridgeGapPowerUp { get; private set; } = null;
    public BombMutator BombPowerUp { get; private set; } = null;
    public GravityMutator GravityMutator { get; private set; } = null;
    public FlingMutator FlingPowerUp { get; private set; } = null;

    /// <summary>
    /// Clears both players' power-ups. No players will have a power-up after this.
    /// </summary>
    public void RemoveAllPowerUps()
    {
        gameManager.Cross.RemovePowerUp(-1);
        gameManager.Circle.RemovePowerUp(-1);
    }

    /// <summary>
    /// Public method to reset all mutators.
    /// </summary>
    public void ResetAllMutators()
    {
        FloatingBlocksMutator.ResetMutator();
        BridgeGapPowerUp.ResetMutator();
        BombPowerUp.ResetMutator();
        GravityMutator.ResetMutator();
        FlingPowerUp.ResetMutator();
    }

    /// <summary>
    /// Recreates mutator counters in the same format as they were when they were deleted.
    /// </summary>
    public void RegenerateActiveMutatorCounters()
    {
        // Gravity is left out here. GravityMutator spawns no counters of its own.
        if (FloatingBlocksMutator.IsEnabled)
        {
            FloatingBlocksMutator.RegenerateCounters();
        }
        if (BridgeGapPowerUp.IsEnabled)
        {
            BridgeGapPowerUp.RegenerateCounters();
        }
        if (BombPowerUp.IsEnabled)
        {
            BombPowerUp.RegenerateCounters();
        }
        if (FlingPowerUp.IsEnabled)
        {
            FlingPowerUp.RegenerateCounters();
        }
    }

    /// <summary>
    /// Calls all mutator OnTurnEnd() functions.
    /// </summary>
    public void OnTurnEnd()
    {
        BombPowerUp.OnTurnEnd();
        BridgeGapPowerUp.OnTurnEnd();
        GravityMutator.OnTurnEnd();
        FlingPowerUp.OnTurnEnd();
    }

    /// <summary>
    /// Spawns all power-up type mutators.
    /// </summary>
    public void SpawnPowerUpCounters()
    {
        // FlingMutator.GenerateCounters returns early when it is disabled or on a joining client.
        // Whether a fling counter then appears also depends on its own board check.
        BridgeGapPowerUp.GenerateCounters();
        BombPowerUp.GenerateCounters();
        FlingPowerUp.GenerateCounters();
    }

    /// <summary>
    /// Moves the parent game-object of the mutator buttons between max and min scroll positions to create scrolling logic.
    /// </summary>
    public void Scroll()
    {
        // The scrollbar value runs from 0 to 1, so 0 sits at the starting height and 1 at the
        // lowest row's offset.
        mutatorList.transform.position = new Vector3(mutatorList.transform.position.x, Mathf.Lerp(minimumScrollHeight, maximumScrollHeight, mutatorScrollbar.value), mutatorList.transform.position.z);
    }

    private void Awake()
    {
        // Mutators are found by tag in Awake, but gameManager is only set in Start.
        // RemoveAllPowerUps must not run before Start.
        mutatorScrollbar = GetComponentInChildren<Scrollbar>();

        FloatingBlocksMutator = GameObject.FindGameObjectWithTag("FloatingBlocksMutator").GetComponent<FloatingBlocksMutator>();
        BridgeGapPowerUp = GameObject.FindGameObjectWithTag("BridgeGapMutator").GetComponent<BridgeGapMutator>();
        BombPowerUp = GameObject.FindGameObjectWithTag("BombMutator").GetComponent<BombMutator>();
        GravityMutator = GameObject.FindGameObjectWithTag("GravityMutator").GetComponent<GravityMutator>();
        FlingPowerUp = GameObject.FindGameObjectWithTag("FlingMutator").GetComponent<FlingMutator>();

        // The scroll range is fixed from the layout's position and child count at Awake, so
        // children added later are not counted.
        SetScrollPoints();
    }

    private void Start()
    {
        gameManager = GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameManager>();
    }

    private void SetScrollPoints()
    {
        minimumScrollHeight = mutatorList.transform.position.y;
        float rowCount = mutatorList.transform.childCount;
        float rowSize = mutatorList.cellSize.y + mutatorList.spacing.y;
        // Each child counts as one row, with five rows visible at once. Example: 8 children, cell
        // height 100 and spacing 10 give a range of 110 * 3 = 330 and a scrollbar size of 5 / 8 =
        // 0.625.
        maximumScrollHeight = minimumScrollHeight + rowSize * (rowCount - 5);
        mutatorScrollbar.size = 5f / rowCount;
    }
}
