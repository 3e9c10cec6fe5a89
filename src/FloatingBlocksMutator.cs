/*
 * Places blocking counters on a share of the board's cells, with the share set by a UI slider.
 * Enable generates the blocks and Disable or ResetMutator clears them, except on a joining client,
 * which returns early. When the host is running, each block is also spawned on the network. Awake
 * reads the slider value and finds its label, and SetSpawnPercentage keeps the percentage and
 * label updated for the next GenerateCounters call.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MutatorNamespace;
using Unity.Netcode;

public class FloatingBlocksMutator : Mutator, IMutatorSlider
{
    float currentSpawnPercentage = 0f;
    [SerializeField]
    GameObject floatingBlockPrefab = null;
    [SerializeField]
    Slider spawnPercentageSlider = null;
    TextMeshProUGUI sliderText = null;
    [SerializeField]
    string sliderTextSuffix = "%";

    public Slider Slider { get => spawnPercentageSlider; set { } }
    public TextMeshProUGUI SliderText { get => sliderText; set { } }
    public string SliderTextSuffix { get => sliderTextSuffix; set { } }

    public override void ResetMutator()
    {
        if (MatchmakingSystem.IsJoiningClient) return;
        
        ClearMutatorCounters();
    }

    public override void OnTurnEnd()
    {

    }

    public override void Enable()
    {
        base.Enable();

        if (MatchmakingSystem.IsJoiningClient) return;

        GenerateCounters();
    }

    public override void Disable()
    {
        base.Disable();

        if (MatchmakingSystem.IsJoiningClient) return;

        ClearMutatorCounters();
    }

    /// <summary>
    /// Spawns a floating block in empty cells until it hits the user spawn amount.
    /// </summary>
    public override void GenerateCounters()
    {
        if (!isEnabled || MatchmakingSystem.IsJoiningClient) return;

        base.GenerateCounters();

        int usedCells = 0;
        // The cap is a share of all cells, and the cast truncates it: with 9 cells at 50%, 9 * 0.5
        // = 4.5 becomes 4 blocks.
        int spawnCap = (int)(gameManager.Cells.Length * (currentSpawnPercentage / 100));

        // The share counts the whole board, so it stops early once no empty cell is left.
        while (usedCells < spawnCap && System.Array.Exists(gameManager.Cells, cell => !cell.Counter))
        {
            // A random pick may land on an occupied cell. The continue retries without counting
            // it, and the Exists check in the loop condition stops the loop once no empty cell is
            // left.
            int position = UnityEngine.Random.Range(0, gameManager.Cells.Length);

            if (gameManager.Cells[position].Counter) continue;

            // Turning off the cell's button stops players from clicking a cell that now holds a
            // block.
            gameManager.Cells[position].GetComponent<Button>().interactable = false;

            Counter counter = Instantiate(floatingBlockPrefab, gameManager.Cells[position].transform.position + Vector3.back, Quaternion.identity).GetComponent<Counter>();

            usedCells++;
            if (MatchmakingSystem.IsHostClient)
            {
                counter.GetComponent<NetworkObject>().Spawn(true);
            }
            counter.AssignToTile(position);
        }

        // Fires once after all blocks are placed, passing 0 as the argument.
        OnUseEvent?.Invoke(0);
    }

    /// <summary>
    /// Set the spawn percentage from a UI slider object as an integer.
    /// </summary>
    public void SetSpawnPercentage()
    {
        currentSpawnPercentage = spawnPercentageSlider.value;
        // The label shows the value truncated to an integer, so a slider value of 37.8 is shown as
        // "37%".
        sliderText.text = ((int)currentSpawnPercentage).ToString() + sliderTextSuffix;
    }

    protected override void Awake()
    {
        base.Awake();

        currentSpawnPercentage = spawnPercentageSlider.value;
        // The label is a TextMeshPro child of the slider's parent. It must be found before
        // SetSpawnPercentage runs, because that method writes to it.
        sliderText = spawnPercentageSlider.transform.parent.GetComponentInChildren<TextMeshProUGUI>();
        SetSpawnPercentage();
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();
    }
}
