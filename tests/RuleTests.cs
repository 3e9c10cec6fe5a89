// The rules that the Game scene's jobs rest on: support, lines, blocks, power-ups, mutators, and
// the error paths found on the way. Helpers are GameTests' (this project's game-scene helpers).
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameTests;

public class RuleTests
{
    /// <summary>
    /// At comes from GameTests and returns the counter at a cell; an empty cell makes this throw,
    /// not return null.
    /// </summary>
    private static string Sprite(int column, int row) => At(column, row).GetComponent<SpriteRenderer>().sprite.name;

    [Fact]
    public void PlacingNeedsAnEmptyCellOnTheBottomRowOrOnANonPowerUpCounter()
    {
        Host host = Play.Local();
        host.Run("click Cell 3,4"); // nothing below
        Assert.Null(At(3, 4));
        // A rejected click does not pass the turn.
        Assert.Equal(0, GM.Turn);
        // Turn reaches 1 and not 2, so the second click on the full cell was rejected.
        host.Run("click Cell 3,5", "click Cell 3,5"); // the second: a full cell
        // Cross moves first, so the moves in these tests alternate cross, circle, and so on.
        Assert.True(At(3, 5).CompareTag("Cross"));
        Assert.Equal(1, GM.Turn);
        host.Run("click Cell 3,4"); // on a player's counter
        Assert.True(At(3, 4).CompareTag("Circle"));

        host.Run("slide Floating Blocks Slider 10", "click Floating Blocks");
        // This is an empty cell directly above a floating block, which counts as support.
        Cell onBlock = Cells.First(c => !c.Counter && c.Down.cell && c.Down.cell.Counter && c.Down.cell.Counter.CompareTag("FloatingBlock"));
        host.Run("click " + onBlock.name);
        Assert.True(onBlock.Counter.CompareTag("Cross"));

        host.Run("click Floating Blocks", "slide Bridge Gap Slider 100", "click Bridge Gap", "wait 3.1");
        // This is an empty cell above a bridge gap power-up that rests on a counter or on the
        // bottom row, so only the power-up blocks the placement.
        Cell OnPowerUp() => Cells.FirstOrDefault(c => !c.Counter && c.Down.cell && c.Down.cell.Counter && c.Down.cell.Counter.CompareTag("BridgeGap")
            && (!c.Down.cell.Down.cell || c.Down.cell.Down.cell.Counter));
        // Filler turns go on until such a cell appears, and the test fails after 30.
        for (int turn = 0; !OnPowerUp(); turn++)
        {
            Assert.True(turn < 30);
            Filler(host);
        }
        Cell above = OnPowerUp();
        int turns = GM.Turn;
        Assert.False(White(above));
        // A click on a power-up places nothing and keeps the turn, unlike a click on a block.
        host.Run("click " + above.name);
        Assert.Null(above.Counter);
        Assert.Equal(turns, GM.Turn);
    }

    [Fact]
    public void LinesScoreAlongTheColumnAndBothDiagonalsThroughThePlacedCounter()
    {
        (string moves, string line)[] games =
        {
            ("0,5 1,5 0,4 1,4 0,3 1,3 0,2", "0,5 0,4 0,3 0,2"),
            ("0,5 1,5 3,5 2,5 2,4 3,4 2,3 3,3 3,2 6,5 1,4", "0,5 1,4 2,3 3,2"),
            ("6,5 5,5 3,5 4,5 4,4 3,4 4,3 3,3 3,2 0,5 5,4", "6,5 5,4 4,3 3,2"),
        };
        // Each game starts afresh; cross plays the odd moves, and the four cells of the listed
        // line must all end up highlighted.
        foreach ((string moves, string line) in games)
        {
            Host host = Play.Local();
            Moves(host, moves);
            // A four-counter line scores exactly 4.
            Assert.Equal("4", Text("Cross Score"));
            Assert.Equal("0", Text("Circle Score"));
            // Each "column,row" pair is split into two ints.
            foreach (int[] cell in line.Split(' ').Select(c => c.Split(',').Select(int.Parse).ToArray()))
            {
                Assert.Equal("cross counter highlighted", Sprite(cell[0], cell[1]));
            }
        }
    }

    [Fact]
    public void LongerLinesScoreTheirLengthPlusTheStreakAndScoredLinesDoNotCountAgain()
    {
        Host host = Play.Local();
        Moves(host, "0,5 0,4 1,5 1,4 2,5 2,4 3,5");
        Assert.Equal("4", Text("Cross Score"));
        // Circle plays 5,5 and cross plays 4,5, which makes the cross row five long, but cells
        // already scored add nothing.
        Moves(host, "5,5 4,5"); // extends the scored row
        Assert.Equal("4", Text("Cross Score"));

        Moves(host, "3,4 0,3 4,4 1,3 6,5 3,3 5,4 4,3 5,3 2,3");
        Assert.Equal("10", Text("Cross Score")); // 4 + (5 + streak 1)
        Assert.Equal("Score Streak: +2", Text("Cross Score Streak"));
        // All five cells of row 3 light up, not just four.
        Assert.All(Enumerable.Range(0, 5), column => Assert.Equal("cross counter highlighted", Sprite(column, 3)));

        Moves(host, "6,4 0,2 6,3 1,2 6,2 3,2 6,1");
        // Circle's first line scores 4, and its streak becomes +1.
        Assert.Equal("4", Text("Circle Score"));
        Assert.Equal("Score Streak: +1", Text("Circle Score Streak"));
        // Circle's line sets cross's streak back to 0 but keeps cross's score.
        Assert.Equal("Score Streak: +0", Text("Cross Score Streak"));
        Assert.Equal("10", Text("Cross Score"));
    }

    [Fact]
    public void SeveralLinesInOneMoveAddAStreakBonus()
    {
        Host host = Play.Local();
        Moves(host, "0,5 0,4 1,5 1,4 2,5 0,3 2,4 6,5 1,3 6,4 0,2 5,5 3,5");
        Assert.Equal("10", Text("Cross Score")); // 4, then 4 + streak 1, then a bonus of 1
        Assert.Equal("Score Streak: +2", Text("Cross Score Streak"));
        // Row 5 and the diagonal 3,5 2,4 1,3 0,2 both pass through 3,5, the last move.
        foreach ((int column, int row) in new[] { (0, 5), (1, 5), (2, 5), (3, 5), (2, 4), (1, 3), (0, 2) })
        {
            Assert.Equal("cross counter highlighted", Sprite(column, row));
        }
    }

    [Fact]
    public void BlocksScoreOnePlusTheBlockStreakWhichAnotherPlayersBlockResets()
    {
        Host host = Play.Local();
        // Circle's 2,5 fills the gap in cross's row and scores 1.
        Moves(host, "0,5 6,5 1,5 6,4 3,5 5,5 4,5 2,5");
        Assert.Equal("1", Text("Circle Score"));
        Moves(host, "0,4 6,3 1,4 5,4 3,4 5,3 4,4 2,4");
        // The second block scores 1 + streak 1 = 2, so the total is 3.
        Assert.Equal("3", Text("Circle Score"));
        Assert.Equal("Block Streak: +2", Text("Circle Block Streak"));

        // Cross's block scores 1 and resets circle's block streak, leaving circle's score at 3.
        Moves(host, "0,3 2,3 1,3 3,3 4,3");
        Assert.Equal("1", Text("Cross Score"));
        Assert.Equal("Block Streak: +1", Text("Cross Block Streak"));
        Assert.Equal("Block Streak: +0", Text("Circle Block Streak"));
        Assert.Equal("3", Text("Circle Score"));
    }

    [Fact]
    public void PowerUpsAreHeldPerPlayerUntilUsedOrTheirMutatorIsTurnedOff()
    {
        Host host = Play.Local(4);
        host.Run("slide Bridge Gap Slider 100", "click Bridge Gap", "wait 3.1");
        Player first = Collect(host, "BridgeGap", skip: 1);
        // The player who did not collect first is the one who uses the power-up.
        Player user = first == GM.Cross ? GM.Circle : GM.Cross;
        Collect(host, "BridgeGap", skip: 1, who: user);

        Select(host, "Bomb"); // not held
        Assert.Null(user.SelectedPowerUp);
        // A failed selection leaves the cursor helper icon off.
        Assert.False(Play.Get<Image>("Cursor Helper Icon").enabled);
        Select(host, "Bridge Gap");
        Assert.NotNull(user.SelectedPowerUp);
        host.Run("click " + Cells.First(c => White(c) && !c.Counter).name);
        // Using the power-up empties the user's slot and turns its icon black, while the other
        // player's stays white.
        Assert.Null(user.PowerUps[0]);
        Assert.Equal(Color.black, Play.Get<Image>(user.Name + " Bridge Gap Icon").color);
        Assert.NotNull(first.PowerUps[0]);
        Assert.Equal(Color.white, Play.Get<Image>(first.Name + " Bridge Gap Icon").color);

        // Turning the mutator off clears every held power-up for both players and removes any
        // spawned one.
        host.Run("wait 0.5", "click Bridge Gap");
        Assert.All(new[] { first, user }, player => Assert.All(player.PowerUps, Assert.Null));
        Assert.Equal(Color.black, Play.Get<Image>(first.Name + " Bridge Gap Icon").color);
        Assert.Null(Find("BridgeGap"));
    }

    [Fact]
    public void BridgeGapAtZeroPercentNeverSpawns()
    {
        Host host = Play.Local(35); // its first roll after the slider is set is 0
        // The slider drops to 0 after the mutator is on, so the roll of 0 must still not spawn.
        host.Run("click Bridge Gap", "wait 3.1", "slide Bridge Gap Slider 0");
        Filler(host);
        Assert.DoesNotContain(Timeline(), group => group.Contains("bridge gap"));
    }

    [Fact]
    public void PowerUpSoundsPlayInALaterMatch()
    {
        Host host = Play.Local();
        // The second match checks that the sound still plays after a return through the main menu.
        foreach (int match in new[] { 1, 2 })
        {
            host.Run("slide Bridge Gap Slider 100", "click Bridge Gap", "wait 3.1");
            Collect(host, "BridgeGap", skip: 1);
            Select(host, "Bridge Gap");
            host.Run("click " + Cells.First(c => White(c) && !c.Counter).name);
            // The ?. lets a missing clip fail the assertion instead of throwing.
            Assert.Equal("bridge gap used", Play.Get<AudioSource>("Bridge Gap Mutator").LastPlayed?.name);
            host.Run("click Main Menu", "click Play", "click Play Local");
        }
    }
}
