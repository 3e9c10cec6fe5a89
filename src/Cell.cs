using System;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using static Cell;

public partial class Cell : MonoBehaviour
{
    private static GameManager gameManager;  //The Game Manager object
    private static MutatorManager mutatorManager;
    private static CursorScript cursorScript;
    public int Index {get; set;} = -1; //The index determining where the cell can be found within the row and column comprising the game-grid.
    public int GroupIndex { get; set; } = -1;
    public Counter Counter {get; private set;} = null; //The Counter residing on the cell. If there is no counter, this is a null reference.
    /// <summary>
    /// Slots follow the CellID order, so adjacentCells[(int)id] is the neighbour in that direction;
    /// the ref properties below alias these slots.
    /// </summary>
    private AdjacentCell[] adjacentCells = new AdjacentCell[(int)CellID.Count];
    /// <summary>The cells that lay adjacent to this one on the grid.</summary>
    public AdjacentCell[] AdjacentCells
    {
        get => adjacentCells; private set => adjacentCells = value;
    }

    /// <summary>
    /// Get the top-left cell that is adjacent to this one on the grid.
    /// </summary>
    public ref AdjacentCell UpLeft => ref adjacentCells[(int)CellID.UpLeft];
    /// <summary>
    /// Get the upwards pointing cell that is adjacent to this one on the grid.
    /// </summary>
    public ref AdjacentCell Up => ref adjacentCells[(int)CellID.Up];
    /// <summary>
    /// Get the top-right cell that is adjacent to this one on the grid.
    /// </summary>
    public ref AdjacentCell UpRight => ref adjacentCells[(int)CellID.UpRight];
    /// <summary>
    /// Get the left-facing cell that is adjacent to this one on the grid.
    /// </summary>
    public ref AdjacentCell Left => ref adjacentCells[(int)CellID.Left];
    /// <summary>
    /// Get the right-facing cell that is adjacent to this one on the grid.
    /// </summary>
    public ref AdjacentCell Right => ref adjacentCells[(int)CellID.Right];
    /// <summary>
    /// Get the bottom-left cell that is adjacent to this one on the grid.
    /// </summary>
    public ref AdjacentCell DownLeft => ref adjacentCells[(int)CellID.DownLeft];
    /// <summary>
    /// Get the downwards-pointing cell that is adjacent to this one on the grid.
    /// </summary>
    public ref AdjacentCell Down => ref adjacentCells[(int)CellID.Down];
    /// <summary>
    /// Get the bottom-right cell that is adjacent to this one on the grid.
    /// </summary>
    public ref AdjacentCell DownRight => ref adjacentCells[(int)CellID.DownRight];

    /// <summary>
    /// The greatest distance between this cell and one that spawns within the grid it resides in.
    /// </summary>
    public static float GreatestDistanceToAdjacentTile { get; private set; }
    /// <summary>
    /// The smallest distance between this cell and one that spawns within the grid it resides in.
    /// </summary>
    public static float SmallestDistanceToAdjacentTile { get; private set; }

    /// <summary>
    /// A neighbour entry is a struct, so edits must go through the ref properties or the array
    /// slot, not a copied value.
    /// </summary>
    public struct AdjacentCell
    {
        public Cell cell;
        public int index;
        public CellID id;
    }

    /// <summary>
    /// The IDs of cells, that are used to identify which cell refereneces are which, and is also used for loops where we skip a cell in the loop based it's ID.
    /// </summary>
    public enum CellID
    {
        Unset = -1, //Cells with graphics but no functionality
        UpLeft, //Cell above and to the left
        Up, //Cell above
        UpRight, //Cell above and to the right
        Left, //Cell to the left
        Right, //Cell to the right
        DownLeft, //cell below and to the left
        Down, //Cell directly beneath
        DownRight, //Cell below and to the right
        /// <summary>
        /// Count equals the number of real directions, eight, matching the length of adjacentCells.
        /// </summary>
        Count //A way to obtain how many IDs there are, and for case-switches where we're unsure of the ID, so we avoid the default case and return early out of the function
    }

    public void ToggleTile(bool interactable, Color colour) //A function that simplifies the toggling of a cell's properties.
    {
        GetComponent<Button>().interactable = interactable;
        GetComponent<Image>().color = colour;
    }

    public void UpdateInteractableState()
    {
        // Null when the cell is empty, so isPowerUp is false for an empty cell.
        bool isPowerUp = (Counter?.CounterType == Counter.CounterTypes.PowerUp);

        //If this tile has a counter that isn't a power-up, we don't need any more consideration for whether it should be interactabel.
        if (Counter && !(isPowerUp))
        {
            ToggleTile(false, Color.grey);
            return;
        }

        bool noCounter = !Counter || isPowerUp;
        // A power-up resting below does not count as support, so a cell above it stays grey.
        bool lowerAdjCellIsFilled = Down.cell?.Counter;
        bool cellIsntPowerUp = (Down.cell?.Counter?.CounterType != Counter.CounterTypes.PowerUp);
        // No cell below means this is the bottom row, which is always supported.
        bool cellIsCellOnEdge = !Down.cell;

        // Only a supported cell can be pressed; an unsupported one is greyed and locked.
        if (noCounter && (cellIsCellOnEdge || (lowerAdjCellIsFilled && cellIsntPowerUp)))
        {
            ToggleTile(true, Color.white);
        }
        else
            ToggleTile(false, Color.grey);
    }

    public void SetCounter(ref Counter counter) //sets a reference compared to the default getter which simply returns the Counter variable
    {
        Counter = counter; //assign as the provided value!
    }
    public void RemoveCounter() //Simlarily to getCounter, it's simply removing the value provided from the private variable, stating clearly no counter is present
    {
        Counter = null; //null it, nothing to see here!
    }

    public void Place() //Spawns a counter, gets the next counter for the next turn and toggles our cells over 2 cycles for step-by-step placing.
    {
        // The online checks below are separate ifs, not else branches, so a mode that matches more
        // than one flag takes the turn more than once.
        if (!MatchmakingSystem.IsOnline) //Locally
        {
            gameManager.TakeTurn(gameManager.WhoseTurnIsIt.Name.ToString(), Index);
        }

        if (MatchmakingSystem.IsHostClient) //If host, call instantly
            gameManager.TakeTurn(gameManager.ChosenPlayer.Name.ToString(), Index); //Now take the turn
        
        if (MatchmakingSystem.IsJoiningClient)   //if the client is requesting a turn...
        {
            // Fling needs its target variables set from this cell before the server request is
            // sent.
            if (gameManager.WhoseTurnIsIt.SelectedPowerUp is FlingMutator)
            {
                mutatorManager.FlingPowerUp.GetFlingVariables(Index);
            }

            gameManager.TakeTurnServerRpc(gameManager.ChosenPlayer.Name.ToString(), Index); //Ask the server to edit the game state!
            cursorScript.ChangeHelperIcon(null);
        }
    }
    
    private void Awake()
    {
        // Managers are looked up before neighbours so every later call finds the shared statics
        // set.
        FindComponents();
        FindAdjacentCells();
    }

    private void Update()
    {
        // Zero means not yet measured; once any cell with an up-right neighbour sets it, the
        // shared static stays fixed for every cell.
        if (GreatestDistanceToAdjacentTile == 0 && UpRight.cell) //If the distance to an adjacent cell is 0, we need to calculate it.
            GreatestDistanceToAdjacentTile = Vector3.Distance(transform.position, UpRight.cell.transform.position); //Calculate distance between this one and an adjacent cell
        
        if(SmallestDistanceToAdjacentTile == 0 && Up.cell) //If the distance to an adjacent cell is 0, we need to calculate it.
            SmallestDistanceToAdjacentTile = Vector3.Distance(transform.position, Up.cell.transform.position); //Calculate distance between this one and an adjacent cell

    }

    private void FindComponents()
    {
        // The references are static, so only the first cell to wake does the tag lookups; each tag
        // must exist in the scene or GetComponent throws on null.
        if (gameManager == null)
            gameManager = GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameManager>();
        if (mutatorManager == null)
            mutatorManager = GameObject.FindGameObjectWithTag("Mutator Manager").GetComponent<MutatorManager>();
        if (cursorScript == null)
            cursorScript = GameObject.FindGameObjectWithTag("Cursor Helper Icon").GetComponent<CursorScript>();
    }

    /// <summary>
    /// Fills adjacentCells from the Game Manager's Cells, which hold the grid row by row from the
    /// top-left, seven wide. Past the board's edge a slot keeps its id, a null cell and an index of -1.
    /// </summary>
    private void FindAdjacentCells()
    {
        const int width = 7;
        int height = gameManager.Cells.Length / width;
        for (CellID id = CellID.UpLeft; id < CellID.Count; id++)
        {
            int block = (int)id < 4 ? (int)id : (int)id + 1; //Position in the 3x3 block around this cell, skipping its centre
            int row = Index / width + block / 3 - 1, column = Index % width + block % 3 - 1;
            int index = (row >= 0 && row < height && column >= 0 && column < width) ? row * width + column : -1;
            adjacentCells[(int)id] = new AdjacentCell { cell = index == -1 ? null : gameManager.Cells[index], index = index, id = id };
        }
    }
}
