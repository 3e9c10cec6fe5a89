/*
 * Detects lines of four or more matching counters through a placed counter and awards points for
 * them, on the host or offline only. CheckForScoringLine defers the work while counters move by
 * queuing them in uncheckedCounters, which CheckUncheckedCounters later drains. For each axis it
 * finds the two ends of the run with LastIndexInLine and walks between them with
 * AggregateCounters. OnScore then scores the run, unless a registered line is a prefix of it.
 * allRegisteredScoringIndexes and the pointsScored and lineScored flags persist across a batch of
 * queued checks; they are reset on its last counter or by MatchResetCallback.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

public class Solutions : NetworkBehaviour
{
    /// <summary>
    /// Minimum run length, in counters, that OnScore accepts, so three in a row scores nothing.
    /// </summary>
    private const int scoreThreshold = 4;
    private const string crossTag = "Cross";
    private const string circleTag = "Circle";
    public enum ScoringMoveType
    {
        ScoringLine,
        BlockedLine,
        NoScore
    }

    [SerializeField] private Sprite circleHighlighted = null;
    [SerializeField] private Sprite crossHighlighted = null;

    // Networking
    private List<Counter> uncheckedCounters = new List<Counter>(); // Mainly used for calling a delay before calculating solutions

    private GameManager gameManager = null;
    private bool pointsScored = false;
    private bool lineScored = false;
    /// <summary>
    /// Index lists of lines already scored. A new line is skipped when one of these is a prefix of
    /// it, and the whole list is cleared once a check awards points.
    /// </summary>
    private List<int[]> allRegisteredScoringIndexes = new List<int[]>();

    public void CheckForScoringLine(Cell tile, bool registerBlocking)
    {
        // Only the host or an offline game evaluates lines; joining clients return here.
        if (MatchmakingSystem.IsJoiningClient)
            return;
        if (!tile || !tile.Counter || !tile.Counter.IsActive.Value || (!tile.Counter.CompareTag(crossTag) && !tile.Counter.CompareTag(circleTag)))
            return;

        // While any counter is moving the board is not settled, so the counter is queued once (the
        // Contains check drops duplicates) and checked later by CheckUncheckedCounters.
        if (Counter.AreAnyCountersMoving)
        {
            if (!uncheckedCounters.Contains(tile.Counter))
                uncheckedCounters.Add(tile.Counter);
            return;
        }

        // GetScoringLine pairs each direction with its opposite, so these four cover the
        // horizontal, vertical and both diagonal axes.
        Cell.AdjacentCell[] directionsToCheck = new Cell.AdjacentCell[4] { tile.UpLeft, tile.Up, tile.UpRight, tile.Left };
        List<int> newScoringIndexes = new List<int>();

        ScoringMoveType scoreType = ScoringMoveType.NoScore;

        // Streak counters start at -1, so the first line found brings them to 0; only the second
        // and later lines in this call trigger the extra streak scoring.
        int scoreStreakPoints = -1;
        int blockerStreakPoints = -1;

        foreach (Cell.AdjacentCell direction in directionsToCheck)
        {
            LineChecker(direction.id, gameManager.Cells[tile.Index].Counter.tag, out scoreType, ref scoreStreakPoints, Player.LastScorer);
            if (scoreType == ScoringMoveType.ScoringLine)
            {
                lineScored = true;
                pointsScored = true;
            }
            if (!registerBlocking)
                continue;

            // Check for Blocked Line Score
            LineChecker(direction.id, gameManager.Cells[tile.Index].Counter.tag == crossTag ? circleTag : crossTag, out scoreType, ref blockerStreakPoints, Player.LastBlocker);
            if (scoreType == ScoringMoveType.BlockedLine)
            {
                pointsScored = true;
            }
        }

        // Highlighting
        if (lineScored)
        {
            // newScoringIndexes also holds blocked-line indexes, so these are highlighted too
            // whenever at least one own-colour line scored in this call.
            foreach(var index in newScoringIndexes)
            {
                if (!gameManager.Cells[index].Counter)
                    continue;
                gameManager.Cells[index].Counter.Scoring(true);
                gameManager.Cells[index].Counter.HighlightCounter(true);
            }
        }

        // During a queued batch only the last queued counter gets past here to reset the flags, so
        // scores from earlier counters in the batch are acted on together.
        if (uncheckedCounters.Count > 0 && tile.Counter != uncheckedCounters.Last())
            return;

        if (pointsScored)
        {
            pointsScored = false;
            allRegisteredScoringIndexes.Clear(); // Outdated solutions shouldn't be counted for anymore
        }
        if (lineScored)
        {
            lineScored = false;
            Counter.DeactivateAllPlayerCounters();
        }

        // Checks one axis for the given tag, then records and rewards a new line. It captures
        // tile, registerBlocking and newScoringIndexes from the enclosing method.
        void LineChecker(Cell.CellID searchDirection, string counterToSearchFor, out ScoringMoveType lineScoreType, ref int streakPoints, Player lastScorer)
        {
            List<int> scoringIndexes = new List<int>();
            bool foundDifferentCounter;
            GetScoringLine(tile.Index, searchDirection, out scoringIndexes, out foundDifferentCounter, registerBlocking, counterToSearchFor);

            // The prefix test runs first, so OnScore, which awards points, is never reached for a
            // line already registered. Points go to the placing counter's owner in both the
            // scoring and the blocking checks.
            if (!StartsWithAnyLine(allRegisteredScoringIndexes.ToArray(), scoringIndexes.ToArray()) && OnScore(tile.Counter.Owner.Name.ToString(), scoringIndexes, foundDifferentCounter, out lineScoreType))
            {
                newScoringIndexes.AddRange(scoringIndexes);
                allRegisteredScoringIndexes.Add(scoringIndexes.ToArray());
                // Example: the first new line takes streakPoints from -1 to 0 with no extra call.
                // A second line in the same call makes it 1 and calls the last scorer's
                // ScorePoints with 2 and that streak.
                streakPoints++;
                if (streakPoints > 0 && lastScorer)
                    lastScorer.ScorePoints(2, streakPoints);
            }
            else
            {
                lineScoreType = ScoringMoveType.NoScore;
            }
        }
    }

    /// <summary>
    /// Re-runs the check with blocking on for each queued counter, then empties the queue. The last
    /// queued counter is the one that triggers the flag reset in CheckForScoringLine.
    /// </summary>
    public void CheckUncheckedCounters()
    {
        foreach (var counter in uncheckedCounters)
        {
            CheckForScoringLine(counter.ParentTile, true);
        }

        uncheckedCounters.Clear();
    }

    public void MatchResetCallback()
    {
        pointsScored = false;
        lineScored = false;
        uncheckedCounters.Clear();
        allRegisteredScoringIndexes.Clear();
    }

    private void Start()
    {
        gameManager = GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameManager>();
    }

    /// <summary>
    /// Finds one end of the run in the given upward or leftward direction, flips to the opposite
    /// direction, finds the other end, then collects the indexes between them. Example: one match
    /// to the Left and two to the Right give a run from the Left cell to two cells right.
    /// </summary>
    private void GetScoringLine(int pressedTileIndex, Cell.CellID searchDirection, out List<int> scoringIndexes, out bool foundDifferentCounter, bool registerBlocking, string counterToSearchFor)
    {
        int startingSearchIndex = LastIndexInLine(pressedTileIndex, searchDirection, counterToSearchFor);

        if (searchDirection == Cell.CellID.UpLeft) // Flipping search direction to look in the correct direction
            searchDirection = Cell.CellID.DownRight;
        else if (searchDirection == Cell.CellID.Up)
            searchDirection = Cell.CellID.Down;
        else if (searchDirection == Cell.CellID.UpRight)
            searchDirection = Cell.CellID.DownLeft;
        else if (searchDirection == Cell.CellID.Left)
            searchDirection = Cell.CellID.Right;

        int lastIndexInOppositeDirection = pressedTileIndex;

        // If the flipped direction falls outside the adjacency range, the far end stays at the
        // pressed tile.
        if ((int)searchDirection >= 0 && (int)searchDirection < (int)Cell.CellID.Count)
            lastIndexInOppositeDirection = LastIndexInLine(pressedTileIndex, searchDirection, counterToSearchFor);

        AggregateCounters(startingSearchIndex, lastIndexInOppositeDirection, searchDirection, registerBlocking, out foundDifferentCounter, out scoringIndexes, counterToSearchFor);
    }

    private void AggregateCounters(int startIndex, int endIndex, Cell.CellID searchDirection, bool registerBlocking, out bool foundDifferentCounter, out List<int> scoringIndexes, string counterToSearchFor)
    {
        scoringIndexes = new List<int>();
        Counter lastValidCounterInLine = gameManager.Cells[startIndex].Counter; // A new variable is necessary for the blocking functionality to work in case of a different counter in the line
        scoringIndexes.Add(lastValidCounterInLine.ParentTile.Index);
        Counter prevCounter = gameManager.Cells[startIndex].Counter;
        // When the pressed tile is the blocker and no opponent counter lies beyond it, the start
        // counter is itself the mismatch, so the one allowed mismatch is already used here.
        foundDifferentCounter = lastValidCounterInLine.tag != counterToSearchFor;

        Cell.AdjacentCell adjacentCell = gameManager.Cells[startIndex].AdjacentCells[(int)searchDirection];

        // Returns early with the indexes gathered so far at an empty cell, an inactive counter or
        // a second mismatched counter. A first mismatch is accepted only when registerBlocking is
        // set.
        while (prevCounter.ParentTile.Index != endIndex)
        {
            if (!adjacentCell.cell || !adjacentCell.cell.Counter || !adjacentCell.cell.Counter.IsActive.Value)
                return;

            if (adjacentCell.cell.Counter.tag != counterToSearchFor)
            {
                if (!registerBlocking || foundDifferentCounter)
                    return;
                foundDifferentCounter = true;
            }

            scoringIndexes.Add(adjacentCell.cell.Counter.ParentTile.Index);
            prevCounter = adjacentCell.cell.Counter;
            adjacentCell = gameManager.Cells[adjacentCell.index].AdjacentCells[(int)searchDirection];
        }
    }

    /// <summary>
    /// Follows searchDirection while each next cell holds an active counter with the wanted tag,
    /// and returns the last index reached. The starting counter counts whatever its tag, so with no
    /// matching neighbour the result is startingIndex.
    /// </summary>
    private int LastIndexInLine(int startingIndex, Cell.CellID searchDirection, string counterToSearchFor)
    {
        Counter latestCounterInLine = gameManager.Cells[startingIndex].Counter;
        Cell.AdjacentCell prevAdjacentCell = latestCounterInLine.ParentTile.AdjacentCells[(int)searchDirection];

        while (prevAdjacentCell.cell != null)
        {
            if (!prevAdjacentCell.cell || !prevAdjacentCell.cell.Counter || !prevAdjacentCell.cell.Counter.IsActive.Value)
                break;

            if (!prevAdjacentCell.cell.Counter.CompareTag(counterToSearchFor))
                break;

            latestCounterInLine = prevAdjacentCell.cell.Counter;
            prevAdjacentCell = gameManager.Cells[prevAdjacentCell.index].AdjacentCells[(int)searchDirection];
        }

        return latestCounterInLine.ParentTile.Index;
    }

    /// <summary>
    /// Rejects runs shorter than the threshold. Otherwise it labels the run blocked if it held a
    /// mismatched counter, then passes the enum value and run length to the owner's ScorePoints.
    /// Owners named other than the two tags get no points, yet the method still returns true.
    /// </summary>
    private bool OnScore(string counterOwner, List<int> scoringIndexes, bool foundDifferentCounter, out ScoringMoveType scoreType)
    {
        if (scoringIndexes.Count < scoreThreshold)
        {
            scoreType = ScoringMoveType.NoScore;
            return false;
        }

        scoreType = foundDifferentCounter ? ScoringMoveType.BlockedLine : ScoringMoveType.ScoringLine;

        if (counterOwner == crossTag)
            gameManager.Cross.ScorePoints((int)scoreType, scoringIndexes.Count);
        else if (counterOwner == circleTag)
            gameManager.Circle.ScorePoints((int)scoreType, scoringIndexes.Count);

        return true;
    }

    /// <summary>
    /// Returns true when a stored line is a prefix of sequence: stored {5,6,7,8} matches
    /// {5,6,7,8,9} but not {4,5,6,7,8}. A stored line longer than sequence never matches, and an
    /// empty lines array returns false.
    /// </summary>
    private static bool StartsWithAnyLine(int[][] lines, int[] sequence)
    {
        bool foundLine = true; // Evaluating once at the end of the loop means the loop is forced to go through all available solutions, even if one is found. We don't want that and this is much cleaner.

        foreach (var scoreLine in lines)
        {
            foundLine = true;
            for (int i = 0; i < scoreLine.Length; i++)
            {
                if (i >= sequence.Length)
                {
                    foundLine = false;
                    break;
                }
                if (scoreLine[i] != sequence[i])
                {
                    foundLine = false;
                    break;
                }
            }

            if (foundLine)
                return true;
        }

        return false;
    }
}
