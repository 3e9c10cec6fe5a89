/*
 * Runs a two-player grid match: it holds the cells, alternates turns between the Cross and Circle
 * players, places counters, applies power-ups, and tracks groups of orthogonally connected counter
 * cells whose outlines are drawn as borders. A turn flows through TakeTurn, which validates the
 * move, runs any selected power-up, places a counter, checks for a scoring line, then merges
 * groups, recomputes outlines, redraws borders and ends the turn. Each of those last steps reads
 * what the previous one wrote, so their order matters. Offline these steps run directly; online
 * the host runs the game logic and replays the group, border, tile-state and end-turn steps on
 * every client through ClientRpcs, while a joining client forwards its moves and resets through
 * ServerRpcs. Group membership is shared state: each cell's GroupIndex is a slot in cellGroups.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using TMPro;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : NetworkBehaviour
{
    private MutatorManager mutatorManager = null;
    /// <summary>
    /// Turn count shown in the UI; EndTurn pre-increments it before displaying it, and RestartGame
    /// sets it back to 0.
    /// </summary>
    public int Turn { get; private set; } = 0;
    public Player WhoseTurnIsIt
    {
        get
        {
            return whoseTurnIsIt;
        }
        private set
        {
            whoseTurnIsIt = value;
        }
    }
    /// <summary>
    /// Backing field of WhoseTurnIsIt; RestartGame assigns it directly rather than through the
    /// property.
    /// </summary>
    private Player whoseTurnIsIt = null;
    /// <summary>
    /// Holds the player who just moved once EndTurn has run; with two alternating players that is
    /// also the one who moves after the current player.
    /// </summary>
    public Player NextPlayersTurn { get; private set; } = null;
    public Player Cross { get; private set; } = null;
    public Player Circle { get; private set; } = null;
    /// <summary>
    /// The player this peer controls online: Cross on the host, Circle on a joining client, left
    /// null offline.
    /// </summary>
    public Player ChosenPlayer { get; private set; } = null;
    /// <summary>
    /// Built in Awake from cellObjects, so a cell's Index is its position in that serialized array.
    /// </summary>
    public Cell[] Cells { get; private set; } = null;
    private Solutions solutionsScript = null;
    /// <summary>
    /// Groups of orthogonally connected counter cells. A cell's GroupIndex is its group's slot
    /// here, so merged groups are nulled rather than removed to keep other indices valid; null
    /// entries inside a group are unused capacity.
    /// </summary>
    private Cell[][] cellGroups = new Cell[0][];
    /// <summary>
    /// Per-group list of cells that have at least one ungrouped orthogonal neighbour, parallel to
    /// cellGroups and rebuilt by GetGroupOutline.
    /// </summary>
    private Cell[][] outlineGroups = new Cell[0][];
    [SerializeField]
    private GameObject tileBorder = null;
    [SerializeField]
    private GameObject[] cellObjects = null;
    [SerializeField]
    private SelectionWheel powerUpWheel = null;
    /// <summary>
    /// Border instances currently on screen, kept so RemoveGroupBorders can destroy them before a
    /// redraw or restart.
    /// </summary>
    private LinkedList<GameObject> groupBorder = new LinkedList<GameObject>();
    private TextMeshProUGUI currentTurnNumber = null;
    private CursorScript cursorScript = null;
    private GameLobby gameLobby = null;
    private Timeline timeline = null;

    /// <summary>
    /// Online with a connected lobby, the host broadcasts the reset to all clients, itself
    /// included, while a joining client asks the server to broadcast it. Without that lobby, or
    /// offline, the reset runs only locally; online with a lobby but neither role set, nothing
    /// happens.
    /// </summary>
    public void ResetGame()
    {
        if (MatchmakingSystem.IsOnline && gameLobby && gameLobby.ConnectedLobby != null)
        {
            if (MatchmakingSystem.IsHostClient)
            {
                ResetGameClientRpc();
            }
            else if (MatchmakingSystem.IsJoiningClient)
            {
                ResetGameServerRpc();
            }
        }
        else
        {
            RestartGame();
        }
    }

    public delegate void EndTurnDelegate();
    /// <summary>
    /// Must not be null when a turn ends, since offline TakeTurn and EndTurnClientRpc invoke it
    /// directly; Awake sets it to EndTurn.
    /// </summary>
    public EndTurnDelegate EndTurnEvent { get; set; } = null;

    /// <summary>
    /// Adds a cell holding a Cross or Circle counter, active or inactive, to a group; other cells
    /// are ignored. It joins the group of the first active Cross/Circle neighbour found, searching
    /// Up, Left, Down, Right, or opens a new group when there is none. Groups start with room for
    /// two and double when full, e.g. a third cell joining [a, b] turns it into [a, b, c, null].
    /// </summary>
    public void AddToTileGroup(Cell cell)
    {
        // Only active Cross and Circle tags count here, so an inactive neighbour never pulls the
        // cell into its group.
        Cell GetNeighbouringCounterCell()
        {
            if (cell.Up.cell && cell.Up.cell.Counter && (cell.Up.cell.Counter.CompareTag("Cross") || cell.Up.cell.Counter.CompareTag("Circle")))
            {
                return cell.Up.cell;
            }
            else if (cell.Left.cell && cell.Left.cell.Counter && (cell.Left.cell.Counter.CompareTag("Cross") || cell.Left.cell.Counter.CompareTag("Circle")))
            {
                return cell.Left.cell;
            }
            else if (cell.Down.cell && cell.Down.cell.Counter && (cell.Down.cell.Counter.CompareTag("Cross") || cell.Down.cell.Counter.CompareTag("Circle")))
            {
                return cell.Down.cell;
            }
            else if (cell.Right.cell && cell.Right.cell.Counter && (cell.Right.cell.Counter.CompareTag("Cross") || cell.Right.cell.Counter.CompareTag("Circle")))
            {
                return cell.Right.cell;
            }
            else
            {
                return default;
            }
        }

        if (!cell.Counter || (!cell.Counter.CompareTag("Cross") && !cell.Counter.CompareTag("Circle") && !cell.Counter.CompareTag("InactiveCross") && !cell.Counter.CompareTag("InactiveCircle")))
        {
            return;
        }

        // The very first grouped cell always opens group 0 without looking at neighbours.
        if (cellGroups.Length == 0)
        {
            cellGroups = new Cell[1][];
            cellGroups[0] = new Cell[2];

            cellGroups[0][0] = cell;

            cell.GroupIndex = 0;
        }
        else
        {
            Cell neighbouringCell = GetNeighbouringCounterCell();

            if (neighbouringCell == null)
            {
                // No neighbour: grow the outer array by one and copy every existing group, so
                // slots and GroupIndex values stay put and nulled slots stay null; e.g. two groups
                // become three, the new one at index 2.
                var cgCopy = cellGroups;


                cellGroups = new Cell[cellGroups.Length + 1][];

                for (int i = 0; i < cgCopy.Length; i++)
                {
                    if (cgCopy[i] == null)
                    {
                        continue;
                    }
                    cellGroups[i] = new Cell[cgCopy[i].Length];
                    cgCopy[i].CopyTo(cellGroups[i], 0);
                }

                var newGroupIndex = cellGroups.Length - 1;
                cellGroups[newGroupIndex] = new Cell[2];

                cellGroups[newGroupIndex][0] = cell;
                cell.GroupIndex = newGroupIndex;
                return;
            }
            else
            {
                // Finds the group containing the neighbour by matching Index; if the neighbour is
                // in no group, the cell is left ungrouped.
                for (int i = 0; i < cellGroups.Length; i++)
                {
                    if (cellGroups[i] == null)
                    {
                        continue;
                    }
                    for (int j = 0; j < cellGroups[i].Length; j++)
                    {
                        if (cellGroups[i][j] == null)
                        {
                            continue;
                        }
                        if (cellGroups[i][j] && cellGroups[i][j].Index == neighbouringCell.Index)
                        {
                            // Fill the first empty slot; when none is left, the group is doubled
                            // and the cell goes into the first slot after the old contents.
                            var freeIndex = GetFirstFreeIndex(cellGroups[i]);
                            if (freeIndex != -1)
                            {
                                cellGroups[i][freeIndex] = cell;
                                cell.GroupIndex = i;
                                return;
                            }
                            else
                            {
                                var cgCopy = cellGroups[i];
                                cellGroups[i] = new Cell[cellGroups[i].Length * 2];
                                cgCopy.CopyTo(cellGroups[i], 0);
                                cellGroups[i][GetFirstFreeIndex(cellGroups[i])] = cell;
                                cell.GroupIndex = i;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds outlineGroups from scratch: a grouped cell is kept if any orthogonal neighbour
    /// exists and has GroupIndex -1. Neighbours in another group don't count, so a cell bordered
    /// only by other groups or the grid edge is left out and gets no border from DrawBorder. Nulled
    /// groups stay null in the outline too.
    /// </summary>
    public void GetGroupOutline()
    {
        outlineGroups = new Cell[cellGroups.Length][];

        for (int i = 0; i < cellGroups.Length; i++)
        {
            var outlineLength = 0;

            if (cellGroups[i] != null)
            {

                // Sized like the group, since each cell is added at most once.
                outlineGroups[i] = new Cell[cellGroups[i].Length];

                for (int j = 0; j < cellGroups[i].Length; j++)
                {
                    if (cellGroups[i][j] != null)
                    {
                        if (outlineLength == outlineGroups[i].Length)
                            DoubleArrayLength(ref outlineGroups[i]);

                        if (cellGroups[i][j].Up.cell != null && cellGroups[i][j].Up.cell.GroupIndex == -1)
                            outlineGroups[i][outlineLength++] = cellGroups[i][j];

                        else if (cellGroups[i][j].Left.cell != null && cellGroups[i][j].Left.cell.GroupIndex == -1)
                            outlineGroups[i][outlineLength++] = cellGroups[i][j];

                        else if (cellGroups[i][j].Down.cell != null && cellGroups[i][j].Down.cell.GroupIndex == -1)
                            outlineGroups[i][outlineLength++] = cellGroups[i][j];

                        else if (cellGroups[i][j].Right.cell != null && cellGroups[i][j].Right.cell.GroupIndex == -1)
                            outlineGroups[i][outlineLength++] = cellGroups[i][j];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called by the host so every client rebuilds its outline from its own cellGroups.
    /// </summary>
    [ClientRpc]
    public void GetGroupOutlineClientRpc()
    {
        GetGroupOutline();
    }

    /// <summary>
    /// Destroys each border from the head of the list until it is empty; Destroy takes effect at
    /// the end of the frame, but the list is emptied at once.
    /// </summary>
    private void RemoveGroupBorders()
    {
        var node = groupBorder.First;
        while(groupBorder.Count > 0)
        {
            Destroy(node.Value);
            groupBorder.Remove(node);
            node = groupBorder.First;
        }
    }

    /// <summary>
    /// Removes the borders drawn before, then draws one along each group's outline.
    /// </summary>
    public void DrawBorder()
    {
        RemoveGroupBorders();

        // Borders take the colour of the last scorer; with neither player as last scorer, the
        // prefab keeps whatever colour it had.
        if (Player.LastScorer == Cross)
        {
            tileBorder.GetComponent<Image>().color = Color.red;
        }
        else if (Player.LastScorer == Circle)
        {
            tileBorder.GetComponent<Image>().color = new Color(0, 0.5f, 1);
        }

        for (int i = 0; i < outlineGroups.Length; i++)
        {
            if (outlineGroups[i] != null)
            {
                // The canvas found by tag parents every border so they render in the UI.
                Transform canvas = GameObject.FindGameObjectWithTag("Canvas").transform;

                for (int j = 0; j < outlineGroups[i].Length; j++)
                {
                    // Skips empty slots and any cell whose Index doesn't resolve to an entry in
                    // Cells.
                    if (outlineGroups[i][j] != null && outlineGroups[i][j].Index < Cells.Length && Cells[outlineGroups[i][j].Index])
                    {
                        // A side gets a border when a neighbour exists there and is ungrouped or
                        // in another group; grid edges get none. Each border sits an eighth of the
                        // sprite width from the cell centre toward that side, e.g. 10 units for an
                        // 80-pixel-wide sprite. Top and bottom borders are turned a quarter turn
                        // so they lie horizontally.
                        if (Cells[outlineGroups[i][j].Index].Up.cell && (Cells[outlineGroups[i][j].Index].Up.cell.GroupIndex == -1 || Cells[outlineGroups[i][j].Index].Up.cell.GroupIndex != outlineGroups[i][j].GroupIndex))
                        {
                            groupBorder.AddLast(Instantiate(tileBorder, outlineGroups[i][j].transform.position + (Vector3.up * outlineGroups[i][j].GetComponent<Image>().sprite.rect.width * 0.125f), Quaternion.LookRotation(Vector3.forward, Vector3.left), canvas));
                        }
                        if (Cells[outlineGroups[i][j].Index].Right.cell && (Cells[outlineGroups[i][j].Index].Right.cell.GroupIndex == -1 || Cells[outlineGroups[i][j].Index].Right.cell.GroupIndex != outlineGroups[i][j].GroupIndex))
                        {
                            groupBorder.AddLast(Instantiate(tileBorder, outlineGroups[i][j].transform.position + (Vector3.right * outlineGroups[i][j].GetComponent<Image>().sprite.rect.width * 0.125f), Quaternion.identity, canvas));
                        }
                        if (Cells[outlineGroups[i][j].Index].Down.cell && (Cells[outlineGroups[i][j].Index].Down.cell.GroupIndex == -1 || Cells[outlineGroups[i][j].Index].Down.cell.GroupIndex != outlineGroups[i][j].GroupIndex))
                        {
                            groupBorder.AddLast(Instantiate(tileBorder, outlineGroups[i][j].transform.position + (Vector3.down * outlineGroups[i][j].GetComponent<Image>().sprite.rect.width * 0.125f), Quaternion.LookRotation(Vector3.forward, Vector3.left), canvas));
                        }
                        if (Cells[outlineGroups[i][j].Index].Left.cell && (Cells[outlineGroups[i][j].Index].Left.cell.GroupIndex == -1 || Cells[outlineGroups[i][j].Index].Left.cell.GroupIndex != outlineGroups[i][j].GroupIndex))
                        {
                            groupBorder.AddLast(Instantiate(tileBorder, outlineGroups[i][j].transform.position + (Vector3.left * outlineGroups[i][j].GetComponent<Image>().sprite.rect.width * 0.125f), Quaternion.identity, canvas));
                        }
                    }
                }
            }
        }
    }

    [ClientRpc]
    public void DrawBorderClientRpc()
    {
        DrawBorder();
    }

    /// <summary>
    /// Drops both group tables without resetting any cell's GroupIndex; RestartGame resets those
    /// first.
    /// </summary>
    public void ClearGroups()
    {
        cellGroups = new Cell[0][];
        outlineGroups = new Cell[0][];
    }

    /// <summary>
    /// Runs only on the host or offline; a joining client's move reaches here through
    /// TakeTurnServerRpc. An empty playerTakingTurn skips the check that the name matches the
    /// current player, and any moving counter rejects the turn.
    /// </summary>
    public void TakeTurn(string playerTakingTurn, int pressedTileIndex)
    {
        //did client send turn?
        if (MatchmakingSystem.IsJoiningClient)
            return;

        //is the pressed tile on the grid?
        if (pressedTileIndex < 0 || pressedTileIndex >= Cells.Length)
            return;

        //are counters moving or not playing person tried to take turn?
        if (Counter.AreAnyCountersMoving || (playerTakingTurn != "" && playerTakingTurn != whoseTurnIsIt.Name.ToString()))
        {
            return;
        }

        //if player is using powerup and it fails, exit early
        bool powerUpSuccessful = false;
        // powerUpSuccessful stays false when no power-up is selected; UsePowerUp may set
        // shouldCounterBePlaced, which forces a counter onto the pressed tile without the
        // placement check.
        bool shouldCounterBePlaced = false;
        if (whoseTurnIsIt.SelectedPowerUp != null)
        {
            powerUpSuccessful = whoseTurnIsIt.UsePowerUp(pressedTileIndex, ref shouldCounterBePlaced);


            if (!powerUpSuccessful)
            {
                return;
            }
        }

        // Traced: a successful power-up with shouldCounterBePlaced false places nothing, even on a
        // valid tile; without a power-up the tile must pass VerifyCounterPlacement.
        bool counterPlaced = false;
        //If counter should be placed OR placement is valid AND no powerup was used
        if (shouldCounterBePlaced || (VerifyCounterPlacement(pressedTileIndex) && ((!powerUpSuccessful) || shouldCounterBePlaced)))
        {
            //PlaceCounter - place counter, remove powerup, set tiles;
            PlaceCounter(pressedTileIndex);
            counterPlaced = true;
        }

        // A move that neither placed a counter nor used a power-up ends here, so the turn is not
        // consumed.
        if (!counterPlaced && !powerUpSuccessful)
            return;


        // Scoring is checked from the pressed cell even when only a power-up acted.
        solutionsScript.CheckForScoringLine(Cells[pressedTileIndex], true);

        // Merging updates the GroupIndex values the outline reads, and the outline is what
        // DrawBorder walks. Online, the host replays each step on every client in the same order
        // instead of running it locally.
        if (!MatchmakingSystem.IsOnline)
        {
            MergeTileGroups();
            GetGroupOutline();
            DrawBorder();
            EndTurnEvent.Invoke();
        }
        else if (MatchmakingSystem.IsHostClient)
        {
            MergeTileGroupsClientRpc();
            GetGroupOutlineClientRpc();
            DrawBorderClientRpc();
            EndTurnClientRpc();
        }
    }

    /// <summary>
    /// Lets a client without ownership submit a move; the server then validates it in TakeTurn.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void TakeTurnServerRpc(string playerTakingTurn, int pressedTileIndex)
    {
        TakeTurn(playerTakingTurn, pressedTileIndex);
    }

    /// <summary>
    /// Power-up collection comes first so the tile's pickup is credited and destroyed before the
    /// player's counter is put on the tile.
    /// </summary>
    public void PlaceCounter(int pressedTileIndex)
    {
        if (MatchmakingSystem.IsJoiningClient)
            return;

        //handle powerups overwriting immovables
        CollectPowerUp(pressedTileIndex);

        //place new counter
        PlacePlayerCounter(pressedTileIndex);

        //update state of tiles w/ updated tiles
        UpdateTileStates();
    }

    /// <summary>
    /// A joining client does nothing here and waits for the host's RPC.
    /// </summary>
    public void UpdateTileStates()
    {
        if (!MatchmakingSystem.IsOnline)
        {
            UpdateTileStatesLocal();
        }
        else if (MatchmakingSystem.IsHostClient)
        {
            UpdateTileStatesClientRpc();
        }
    }

    /// <summary>
    /// Fills Cells and sets EndTurn as the default end-of-turn handler before Start, whose tile
    /// update needs Cells. Also sets the game clock to 1.3x, which scales all time-based motion.
    /// </summary>
    private void Awake()
    {
        solutionsScript = GetComponent<Solutions>();
        Cells = new Cell[cellObjects.Length];

        EndTurnEvent = EndTurn;

        var index = 0;
        foreach (var item in cellObjects)
        {
            Cells[index] = item.GetComponent<Cell>();
            Cells[index].Index = index;
            ++index;
        }

        Time.timeScale = 1.3f;

        // The interactive mutators' cache still points at the previous match's scene objects.
        MutatorNamespace.IInteractiveMutator.ResetStaticVariables();
    }

    /// <summary>
    /// Finds and initializes crosses, circles, ui, etc.
    /// Sets inital tile states to match turn
    /// </summary>
    private void Start()
    {
        Cross = GameObject.FindGameObjectWithTag("Cross Player").GetComponent<Player>();
        Circle = GameObject.FindGameObjectWithTag("Circle Player").GetComponent<Player>();

        mutatorManager = GameObject.FindGameObjectWithTag("Mutator Manager").GetComponent<MutatorManager>();

        gameLobby = GameLobby.Singleton ?? FindAnyObjectByType<GameLobby>();

        cursorScript = GameObject.FindGameObjectWithTag("Cursor Helper Icon").GetComponent<CursorScript>();
        currentTurnNumber = GameObject.FindGameObjectWithTag("Current Turn Number").GetComponent<TextMeshProUGUI>();
        timeline = GameObject.FindGameObjectWithTag("Timeline").GetComponent<Timeline>();

        // Offline neither branch runs, so ChosenPlayer stays null and the power-up wheel reads the
        // current player instead.
        if (MatchmakingSystem.IsHostClient)
        {
            ChosenPlayer = Cross;
        }
        else if (MatchmakingSystem.IsJoiningClient)
        {
            ChosenPlayer = Circle;
        }

        //Initialise starting state
        WhoseTurnIsIt = Cross;
        NextPlayersTurn = Circle;

        //Initialise tile states
        UpdateTileStatesLocal();
    }

    private void Update()
    {
        HandlePowerUpWheelInput();
    }

    /// <summary>
    /// Returns the match to its opening state on this peer: Cross to move, turn 0, and scores,
    /// timeline, mutators, power-ups, counters and groups reset. Online it runs on every client
    /// through ResetGameClientRpc.
    /// </summary>
    private void RestartGame()
    {
        whoseTurnIsIt = Cross;
        NextPlayersTurn = Circle;
        Turn = 0;
        currentTurnNumber.text = Turn.ToString();
        Cross.ResetScore();
        Circle.ResetScore();

        timeline.InitialiseTimeline(false);

        mutatorManager.RemoveAllPowerUps();
        mutatorManager.ResetAllMutators();

        powerUpWheel.RefreshPowerUpIcons();
        powerUpWheel.RefreshBackButton();

        Counter.DestroyAllCounters();
        Counter.ResetStaticVariables();

        solutionsScript.MatchResetCallback();


        MutatorNamespace.IInteractiveMutator.ResetStaticVariables();

        RemoveGroupBorders();

        // GroupIndex must go back to -1 while cellGroups still lists the cells; after ClearGroups
        // nothing references them, and stale values would make the outline and merge checks treat
        // empty cells as grouped.
        for (int gCount = 0; gCount < cellGroups.Length; gCount++)
        {
            if (cellGroups[gCount] == null)
            {
                continue;
            }
            for (int cCount = 0; cCount < cellGroups[gCount].Length; cCount++)
            {
                if (cellGroups[gCount][cCount])
                {
                    cellGroups[gCount][cCount].GroupIndex = -1;
                }
            }
        }
        ClearGroups();
        // Destroy lands at the end of the frame, so the cells are emptied now for the regenerated counters.
        foreach (Cell cell in Cells)
        {
            cell.RemoveCounter();
        }
        // Mutator counters are regenerated only after the cells are emptied; tile interactivity is
        // then refreshed for the new board.
        mutatorManager.RegenerateActiveMutatorCounters();
        UpdateTileStatesLocal();
    }

    /// <summary>
    /// Any client may request a reset; the server forwards it to all clients.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void ResetGameServerRpc()
    {
        ResetGameClientRpc();
    }

    [ClientRpc]
    private void ResetGameClientRpc()
    {
        RestartGame();
    }

    /// <summary>
    /// Clears the wheel selection, lets mutators react, swaps current and next player and bumps the
    /// turn number. Deselecting the new player's power-up, refreshing the wheel and resetting the
    /// cursor happen only offline. E.g. after Cross moves on turn 0, Circle is current,
    /// NextPlayersTurn is Cross and the display reads 1.
    /// </summary>
    private void EndTurn()
    {
        powerUpWheel.SelectOption(-1);

        mutatorManager.OnTurnEnd();


        NextPlayersTurn = WhoseTurnIsIt;

        if (WhoseTurnIsIt == Cross)
        {
            WhoseTurnIsIt = Circle;
        }
        else
        {
            WhoseTurnIsIt = Cross;
        }

        if (!MatchmakingSystem.IsOnline)
        {
            WhoseTurnIsIt.SelectPowerUp(-1);

            powerUpWheel.RefreshPowerUpIcons();
            powerUpWheel.RefreshBackButton();

            cursorScript.ChangeHelperIcon();
        }

        currentTurnNumber.text = (++Turn).ToString();
    }

    /// <summary>
    /// Runs the end-of-turn handler on every client, the host included, so each keeps its own turn
    /// state in step.
    /// </summary>
    [ClientRpc]
    private void EndTurnClientRpc()
    {
        EndTurnEvent.Invoke();
    }

    /// <summary>
    /// Pressing the right mouse button opens the power-up wheel at the cursor; releasing it picks
    /// the highlighted option. Online, the selection is read from the local player rather than
    /// whoever's turn it is.
    /// </summary>
    private void HandlePowerUpWheelInput()
    {
        if (Input.GetMouseButtonDown(1))
        {
            powerUpWheel.gameObject.SetActive(true);
            powerUpWheel.gameObject.transform.position = Input.mousePosition;
        }

        if (Input.GetMouseButtonUp(1))
        {
            powerUpWheel.SelectOption();
            //if online, make sure player is the one releasing right mouse
            Player player = MatchmakingSystem.IsOnline ? ChosenPlayer : WhoseTurnIsIt;
            //if player selected powerup, handle enabling tiles
            if (player.SelectedPowerUp != null)
            {
                // A selected power-up decides which tiles are enabled; with none, normal tile
                // states come back.
                player.SelectedPowerUp.ToggleTiles();
            }
            //if player selected nothing, set tiles back to normal
            else
            {
                UpdateTileStatesLocal();
            }
            //if no powerup was selected, reset icon
            if (player.SelectedPowerUp == null)
            {
                cursorScript.ChangeHelperIcon();
            }
        }
    }

    /// <summary>
    /// Counters stack from the bottom: a tile is playable when it has no cell below, or the cell
    /// below holds a counter that is not a power-up. An empty cell below, or a power-up below,
    /// makes it invalid.
    /// </summary>
    private bool VerifyCounterPlacement(int tileIndex)
    {
        //If tile below doesn't exist, or if counter below exists but isn't PowerUp, return true
        if (Cells[tileIndex].Down.cell == null || (Cells[tileIndex].Down.cell.Counter && (Cells[tileIndex].Down.cell.Counter.CounterType != Counter.CounterTypes.PowerUp)))
        {
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// Only BridgeGap, Bomb and Fling pickups are collected, each granting the matching power-up to
    /// the current player and destroying its object; any other counter, or an empty tile, is left
    /// alone.
    /// </summary>
    private void CollectPowerUp(int powerUpTileIndex)
    {
        if (!Cells[powerUpTileIndex].Counter)
        {
            return;
        }

        if (Cells[powerUpTileIndex].Counter.CompareTag("BridgeGap"))
        {
            WhoseTurnIsIt.Collect(mutatorManager.BridgeGapPowerUp);
            Destroy(Cells[powerUpTileIndex].Counter.gameObject);
        }
        else if (Cells[powerUpTileIndex].Counter.CompareTag("Bomb"))
        {
            WhoseTurnIsIt.Collect(mutatorManager.BombPowerUp);
            Destroy(Cells[powerUpTileIndex].Counter.gameObject);
        }
        else if (Cells[powerUpTileIndex].Counter.CompareTag("Fling"))
        {
            WhoseTurnIsIt.Collect(mutatorManager.FlingPowerUp);
            Destroy(Cells[powerUpTileIndex].Counter.gameObject);
        }
    }

    /// <summary>
    /// Creates the current player's counter one unit along Vector3.back from the tile. On the host
    /// it is spawned as a network object, its owner tag is set on all clients, and the tile is
    /// disabled on every client. Otherwise (offline, since PlaceCounter stops joining clients)
    /// owner and tile are set locally. Movement handling starts last either way.
    /// </summary>
    private void PlacePlayerCounter(int playerCounterTileIndex)
    {
        Counter c = Instantiate(WhoseTurnIsIt.Counter, Cells[playerCounterTileIndex].transform.position + Vector3.back, Quaternion.identity).GetComponent<Counter>();
        
        if (MatchmakingSystem.IsHostClient)
        {
            c.GetComponent<NetworkObject>().Spawn();
            //sets appropriate gameobject tag on clients
            c.SetOwnerClientRpc();

            c.AssignToTile(playerCounterTileIndex);

            //deactivation relies on netcode code
            DeactivateTileClientRpc(playerCounterTileIndex);
        }
        else
        {
            //sets appropriate gameobject tag locally
            c.SetOwner(WhoseTurnIsIt);

            c.AssignToTile(playerCounterTileIndex);

            Cells[playerCounterTileIndex].ToggleTile(false, Color.grey);
        }
        c.HandleMovementEvents();
    }

    /// <summary>
    /// Each cell decides its own interactable state; this only walks them all.
    /// </summary>
    private void UpdateTileStatesLocal()
    {
        for (int i = 0; i < Cells.Length; ++i)
        {
            Cells[i].UpdateInteractableState();         
        }
    }

    [ClientRpc]
    private void UpdateTileStatesClientRpc()
    {
        UpdateTileStatesLocal();
    }

    [ClientRpc]
    private void DeactivateTileClientRpc(int tileIndex)
    {
        Cells[tileIndex].ToggleTile(false, Color.grey);
    }

    /// <summary>
    /// MergeTileGroup merges one pair per call, so repeating until it returns false joins every
    /// touching group; e.g. a cell in group 0 touching group 2 and group 3 needs two passes.
    /// </summary>
    private void MergeTileGroups()
    {
        while(MergeTileGroup())
        {
        }
    }

    [ClientRpc]
    private void MergeTileGroupsClientRpc()
    {
        MergeTileGroups();
    }

    /// <summary>
    /// Finds the first grouped cell with an orthogonal neighbour in a different group and folds
    /// that group into the cell's group. It returns after one merge because the arrays and indices
    /// it is iterating have just changed.
    /// </summary>
    private bool MergeTileGroup()
    {
        if (cellGroups.Length == 0)
        {
            return false;
        }

        for (int i = 0; i < cellGroups.Length; i++)
        {
            if (cellGroups[i] == null)
            {
                continue;
            }

            for (int j = 0; j < cellGroups[i].Length; j++)
            {
                if (cellGroups[i][j] == null)
                {
                    continue;
                }

                for (int k = 0; k < (int)Cell.CellID.Count; k++)
                {
                    Cell adjacentCell = cellGroups[i][j].AdjacentCells[k].cell;
                    if (adjacentCell == null)
                    {
                        continue;
                    }


                    // Only the four orthogonal directions join groups; any other CellID direction
                    // is skipped.
                    if (k != (int)Cell.CellID.Up && k != (int)Cell.CellID.Left && k != (int)Cell.CellID.Down && k != (int)Cell.CellID.Right)
                    {
                        continue;
                    }

                    if (adjacentCell.GroupIndex == -1 || cellGroups[i][j].GroupIndex == adjacentCell.GroupIndex)
                    {
                        continue;
                    }


                    // Group i grows to both lengths combined, and the other group is copied in
                    // from i's first empty slot, e.g. [a, null] plus [b, c] becomes [a, b, c,
                    // null]. The other slot is nulled rather than removed, keeping every other
                    // group's index valid, and every cell is relabelled with i.
                    var cgCopy = cellGroups[i];
                    cellGroups[i] = new Cell[cellGroups[i].Length + cellGroups[adjacentCell.GroupIndex].Length];
                    cgCopy.CopyTo(cellGroups[i], 0);

                    cellGroups[adjacentCell.GroupIndex].CopyTo(cellGroups[i], GetFirstFreeIndex(cellGroups[i]));

                    cellGroups[adjacentCell.GroupIndex] = null;

                    for (int l = 0; l < cellGroups[i].Length; l++)
                    {
                        if (cellGroups[i][l] != null)
                        {
                            cellGroups[i][l].GroupIndex = i;
                        }
                    }
                    return true;
                }

            }
        }
        return false;
    }
    /// <summary>
    /// Takes object[] so any reference array fits; the null test compares object references, so
    /// Unity's overloaded equality does not apply. Returns -1 when every slot is filled.
    /// </summary>
    private int GetFirstFreeIndex(object[] array)
    {
        for (int i = 0; i < array.Length; i++)
        {
            if (array[i] == null)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Replaces the caller's array through ref with one twice as long, keeping the contents at the
    /// front; a zero-length array stays zero-length.
    /// </summary>
    private void DoubleArrayLength(ref Cell[] array)
    {
        Cell[] temp = array;
        array = new Cell[array.Length * 2];
        temp.CopyTo(array, 0);
    }
}
