// The Game scene's jobs, one test each, driven through the start's commands.
using System;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test builds a fresh match with Play.Local, seeded or not, or with Play.Start, and drives it
/// only through host.Run commands. The static helpers read GM anew on every call, so after a reset
/// or a scene change they follow whatever Game Manager the scene then holds.
/// </summary>
public class GameTests
{
    // ---- helpers, shared with RuleTests ----

    internal static GameManager GM => Play.Get<GameManager>("Game Manager");
    /// <summary>
    /// Cell.Index % 7 is the column throughout, so the board is seven columns wide; 42 cells in
    /// all, as the floating-block counts below show (40 free plus 2 taken).
    /// </summary>
    internal static Cell[] Cells => GM.Cells;
    /// <summary>
    /// Column first, then row. Row 5 is the bottom: once 2,5 is taken, 2,4 turns white and 2,3
    /// stays locked.
    /// </summary>
    internal static Counter At(int column, int row) => Play.Cell(column, row).Counter;
    /// <summary>
    /// White marks a cell the current player may click; taken and unsupported cells turn grey, as
    /// the first test checks.
    /// </summary>
    internal static bool White(Cell cell) => cell.GetComponent<Image>().color == Color.white;
    /// <summary>
    /// Reads the TextMeshPro text when the object has a TMP_Text with non-null text, and otherwise
    /// the legacy Text of that name.
    /// </summary>
    internal static string Text(string name) => Play.Find(name).GetComponent<TMP_Text>()?.text ?? Play.Get<Text>(name).text;
    /// <summary>
    /// Gives the first cell, in Cells order, whose counter has the tag, or null when no counter has
    /// it.
    /// </summary>
    internal static Cell Find(string tag) => Cells.FirstOrDefault(c => c.Counter && c.Counter.CompareTag(tag));
    /// <summary>
    /// Only active clones count, so a border switched off rather than destroyed drops out of the
    /// total.
    /// </summary>
    internal static int Borders() => Engine.AllObjects().Count(go => go.activeInHierarchy && go.name == "Tile Border(Clone)");

    /// <summary>Clicks the cells in turn ("0,5 1,5 ..."), Cross first.</summary>
    internal static void Moves(Host host, string cells)
    {
        // There is no wait between clicks, because each plain placement passes the turn at once,
        // so the cells go to Cross, Circle, Cross and so on.
        foreach (string cell in cells.Split(' ')) { host.Run("click Cell " + cell); }
    }

    /// <summary>The current player takes the lowest free supported cell (not in column skip), then waits out moving counters.</summary>
    internal static void Filler(Host host, int skip = -1)
    {
        // Cells is searched from its end, highest index first, and White already leaves out
        // unsupported cells. skip keeps one column (Index % 7) free, as skip 1 keeps column 1 open
        // for a Bridge Gap.
        Cell free = Cells.Reverse().FirstOrDefault(c => c.Index % 7 != skip && !c.Counter && White(c));
        // This fails when no white, empty cell is left outside the skipped column.
        Assert.NotNull(free);
        host.Run("click " + free.name, "wait 0.5");
    }

    /// <summary>Plays on until a power-up of that tag can be taken (by who, if given), takes it, and lets the other player move: its collector's turn again.</summary>
    internal static Player Collect(Host host, string tag, int skip = -1, Player who = null)
    {
        // A counter with the tag on a white cell is a power-up the current player can click to
        // take.
        Cell Takeable() => Cells.FirstOrDefault(c => c.Counter && c.Counter.CompareTag(tag) && White(c));
        // && binds tighter than ||, so play goes on while nothing is takeable or, when who is
        // given, while it is the other player's turn.
        for (int turn = 0; !Takeable() || who && GM.WhoseTurnIsIt != who; turn++)
        {
            // After thirty filler turns the test gives up on the power-up appearing.
            Assert.True(turn < 30, "no " + tag + " came down");
            Filler(host, skip);
        }
        // The collector is read before the click, since taking the power-up passes the turn.
        Player collector = GM.WhoseTurnIsIt;
        host.Run("click " + Takeable().name, "wait 0.5");
        Filler(host, skip);
        return collector;
    }

    /// <summary>Opens the wheel with the right button and releases it over an option.</summary>
    internal static void Select(Host host, string option)
    {
        (int x, int y) = option == "Bridge Gap" ? (0, 100) : option == "Bomb" ? (-90, -50) : (90, -50);
        // The wheel opens where the right button goes down, at (500, 500). The release offset
        // picks the option: 100 straight up for Bridge Gap, (-90, -50) for Bomb, and (90, -50) for
        // any other name, which here is Fling.
        host.Run("mouse 500 500", "right down", $"mouse {500 + x} {500 + y}", "right up");
    }

    /// <summary>A match where the current player has collected and selected the Bomb.</summary>
    internal static Player BombSelected(Host host)
    {
        // The Bomb mutator must be on for a Bomb counter to come down for Collect to find.
        host.Run("click Bomb", "wait 3.1");
        Player player = Collect(host, "Bomb");
        Select(host, "Bomb");
        return player;
    }

    /// <summary>The timeline's groups in order, each as its icons joined by +.</summary>
    internal static string[] Timeline() => Play.Find("Timeline Events").transform.Cast<Transform>()
        .Select(g => string.Join("+", g.GetComponentsInChildren<Image>().Where(i => i.enabled).Select(i => i.sprite.name))).ToArray();

    /// <summary>
    /// Gives ten entries with the first at even indices. ("cross", "circle") gives cross at 0, 2,
    /// 4, 6 and 8 and circle between: the shape of a fresh timeline.
    /// </summary>
    private static string[] Alternating(string first, string second) => Enumerable.Range(0, 10).Select(i => i % 2 == 0 ? first : second).ToArray();

    /// <summary>
    /// The tags are sorted ordinally so a board compares as one string, whatever cells its counters
    /// sit in. "BridgeGap" sorts before "FloatingBlock".
    /// </summary>
    private static string Tags() => string.Join(" ", Cells.Where(c => c.Counter).Select(c => c.Counter.tag).OrderBy(t => t, StringComparer.Ordinal));

    /// <summary>
    /// Both checks are needed: a scored line leaves counters inactive and also drawn grey.
    /// </summary>
    private static bool Grey(Counter counter) => !counter.IsActive.Value && counter.GetComponent<SpriteRenderer>().color == Color.grey;

    // ---- the jobs ----

    [Fact]
    public void PlacingACounterGreysItsCellAndPassesTheTurn()
    {
        Host host = Play.Local();
        host.Run("click Cell 2,5");
        Assert.True(At(2, 5).CompareTag("Cross"));
        Assert.Same(GM.Cross, At(2, 5).Owner);
        Assert.Equal(Color.grey, Play.Get<Image>("Cell 2,5").color);
        Assert.False(Play.Get<Button>("Cell 2,5").interactable);
        Assert.True(White(Play.Cell(2, 4)));
        Assert.False(Play.Get<Button>("Cell 2,3").interactable); // unsupported: grey and locked
        Assert.Same(GM.Circle, GM.WhoseTurnIsIt);
        // The turn label counts placements: 1 after Cross's first counter, and 2 once Circle has
        // answered.
        Assert.Equal("1", Text("Current Turn Number"));

        host.Run("click Cell 2,4");
        Assert.True(At(2, 4).CompareTag("Circle"));
        Assert.Same(GM.Cross, GM.WhoseTurnIsIt);
        Assert.Equal(2, GM.Turn);
        Assert.Equal("2", Text("Current Turn Number"));
    }

    [Fact]
    public void FourInARowScoresHighlightsTheLineAndGreysAllCounters()
    {
        Host host = Play.Local();
        // Cross takes 0,5 to 3,5 along the bottom row and Circle takes 0,4 to 2,4 above it. The
        // seventh click completes Cross's four, and the line of four scores 4.
        Moves(host, "0,5 0,4 1,5 1,4 2,5 2,4 3,5");
        Assert.Equal("4", Text("Cross Score"));
        Assert.Equal("0", Text("Circle Score"));
        Assert.Equal("Score Streak: +1", Text("Cross Score Streak"));
        // Only the line's four counters take the highlighted sprite; Circle's 0,4 keeps its plain
        // one.
        for (int column = 0; column < 4; column++)
        {
            Assert.Equal("cross counter highlighted", At(column, 5).GetComponent<SpriteRenderer>().sprite.name);
            Assert.True(At(column, 5).IsScoring.Value);
        }
        Assert.Equal("circle counter", At(0, 4).GetComponent<SpriteRenderer>().sprite.name);
        // The score greys every counter on the board and makes it inactive, not only the counters
        // of the line.
        Assert.All(Cells.Where(c => c.Counter), c => Assert.True(Grey(c.Counter)));
        AudioSource sound = GM.Cross.GetComponent<AudioSource>();
        Assert.Equal("line scored", sound.LastPlayed.name);
        Assert.True(sound.isPlaying);
        // Three decimals of tolerance are allowed, since the volume is 0.92 scaled by the options'
        // SFX volume.
        Assert.Equal(0.92f * OptionsMenu.SFXVolume, sound.volume, 3);
    }

    [Fact]
    public void BreakingARunScoresBlockPoints()
    {
        Host host = Play.Local();
        // Cross holds 0,5, 1,5, 3,5 and 4,5. Circle's last click on 2,5 fills the one gap that
        // would have given Cross five in a row, which counts as a block worth 1.
        Moves(host, "0,5 0,4 1,5 1,4 3,5 3,4 4,5 2,5");
        Assert.Equal("1", Text("Circle Score"));
        Assert.Equal("Block Streak: +1", Text("Circle Block Streak"));
        Assert.Equal("0", Text("Cross Score"));
        Assert.Equal("line blocked", GM.Circle.GetComponent<AudioSource>().LastPlayed.name);
        // No line was scored, so the counters stay active.
        Assert.True(At(0, 5).IsActive.Value);
    }

    [Fact]
    public void TimelineAlternatesSlidesAndRunsTheLeavingGroupsEvents()
    {
        Host host = Play.Local();
        // A spawn chance of 100% makes the first turn's new timeline group carry a bridge gap.
        // Before any move, the ten groups alternate starting from cross.
        host.Run("slide Bridge Gap Slider 100", "click Bridge Gap", "wait 3.1");
        Assert.Equal(Alternating("cross", "circle"), Timeline());

        // One turn shifts the timeline by one: the front group leaves, the rest move up, and the
        // new group at index 9 holds the bridge gap icon.
        host.Run("click Cell 0,5", "wait 0.5");
        string[] timeline = Timeline();
        Assert.Equal(Alternating("circle", "cross").Take(9), timeline.Take(9));
        Assert.Equal("cross+bridge gap", timeline[9]);

        // Nine more turns move the first turn's group from index 9 to the front (9 − 9 = 0)
        // without running it, so no bridge gap is on the board yet.
        for (int turn = 2; turn <= 10; turn++) { Filler(host); }
        Assert.Null(Find("BridgeGap"));
        Filler(host); // the group that the first turn made leaves the front
        Assert.NotNull(Find("BridgeGap"));
    }

    [Fact]
    public void ACollectedPowerUpIsSelectedOnTheWheel()
    {
        Host host = Play.Local(4);
        host.Run("slide Bridge Gap Slider 100", "click Bridge Gap", "wait 3.1");
        // Column 1 is kept empty so that empty cells with counters on both sides can arise.
        Player player = Collect(host, "BridgeGap", skip: 1);
        Player other = player == GM.Cross ? GM.Circle : GM.Cross;
        Assert.True(player.CanBridge);
        Assert.Equal(Color.white, Play.Get<Image>(player.Name + " Bridge Gap Icon").color);
        Assert.Equal(Color.black, Play.Get<Image>(other.Name + " Bridge Gap Icon").color);

        // Pressing the right button centres the wheel on the pointer.
        host.Run("mouse 700 300", "right down");
        Assert.Equal(new Vector3(700, 300, 0), Play.Find("Selection Wheel").transform.position);
        // Releasing 100 above the centre picks Bridge Gap, as in Select, and the wheel is then
        // removed.
        host.Run("mouse 700 400", "right up");
        Assert.Same(Play.Get<BridgeGapMutator>("Bridge Gap Mutator"), player.SelectedPowerUp);
        Assert.Null(Play.Find("Selection Wheel"));
        Image helper = Play.Get<Image>("Cursor Helper Icon");
        Assert.True(helper.enabled);
        Assert.Equal("bridge gap", helper.sprite.name);
        // A side is closed when it is off the board or holds a counter that is not a power-up.
        bool Closed(Cell side) => !side || side.Counter && side.Counter.CounterType != Counter.CounterTypes.PowerUp;
        // At least one cell must be white, so the check below cannot pass on an all-grey board.
        Assert.Contains(Cells, White);
        // With Bridge Gap selected, a cell is white exactly when it is empty or holds a power-up
        // and both its sides are closed.
        Assert.All(Cells, c => Assert.Equal((!c.Counter || c.Counter.CounterType == Counter.CounterTypes.PowerUp) && Closed(c.Left.cell) && Closed(c.Right.cell), White(c)));
    }

    [Fact]
    public void BombClearsAPlusShapeWithItsEffectAndSound()
    {
        Host host = Play.Local(4);
        Player player = BombSelected(host);
        // With the Bomb selected every cell is white, so any cell can be aimed at.
        Assert.All(Cells, c => Assert.True(White(c)));
        // The target is the last player counter in Cells order. The plus is the target and its
        // four neighbours, and the Where drops neighbours that lie off the board.
        Cell target = Cells.Last(c => c.Counter && c.Counter.CounterType == Counter.CounterTypes.Player);
        Cell[] plus = new[] { target, target.Up.cell, target.Down.cell, target.Left.cell, target.Right.cell }.Where(c => c).ToArray();
        // Counters outside the plus are recorded with their cells, to check afterwards that each
        // is left where it was.
        var others = Cells.Except(plus).Where(c => c.Counter && c.Counter.CounterType == Counter.CounterTypes.Player).ToDictionary(c => c, c => c.Counter);
        // Using the Bomb passes the turn, so Turn goes up by one.
        int turn = GM.Turn;

        host.Run("click " + target.name);
        Assert.All(plus, c => Assert.Null(c.Counter));
        Assert.All(others, pair => Assert.Same(pair.Value, pair.Key.Counter));
        GameObject effect = Play.Find("Bomb Particles(Clone)");
        // Vector3.back is (0, 0, −1), so the effect sits one unit in front of the cell along z.
        Assert.Equal(target.transform.position + Vector3.back, effect.transform.position);
        AudioSource sound = Play.Get<AudioSource>("Bomb Mutator");
        Assert.Equal("bomb used", sound.LastPlayed.name);
        Assert.True(sound.isPlaying);
        // PowerUps has one slot per power-up: 0 for Bridge Gap, 1 for Bomb and 2 for Fling, as the
        // three power-up tests read them. The used slot is emptied and its icon turns black.
        Assert.Null(player.PowerUps[1]);
        Assert.Equal(Color.black, Play.Get<Image>(player.Name + " Bomb Icon").color);
        Assert.Equal(turn + 1, GM.Turn);
    }

    [Fact]
    public void BridgeGapPlacesACounterTetheredAcrossAGap()
    {
        Host host = Play.Local(4);
        host.Run("slide Bridge Gap Slider 100", "click Bridge Gap", "wait 3.1");
        Player player = Collect(host, "BridgeGap", skip: 1);
        Select(host, "Bridge Gap");
        // a gap that plain placement refuses: nothing, or only a power-up, below
        Cell gap = Cells.First(c => c.Index % 7 == 1 && White(c) && !c.Counter && c.Down.cell && (!c.Down.cell.Counter || c.Down.cell.Counter.CounterType == Counter.CounterTypes.PowerUp));
        // The neighbours are read before the click so the tethers can be checked after it.
        Counter left = gap.Left.cell.Counter, right = gap.Right.cell.Counter;

        host.Run("click " + gap.name);
        Counter placed = gap.Counter;
        Assert.True(placed.CompareTag(player.Name));
        Assert.True(placed.IsTethered && left.IsTethered && right.IsTethered);
        // The placed counter has one spring joint per side, left then right, each joined to that
        // neighbour's body.
        Assert.Equal(new[] { left, right }.Select(c => c.GetComponent<Rigidbody2D>()),
            placed.GetComponents<SpringJoint2D>().Select(j => j.connectedBody));
        Assert.Equal(4, placed.GetComponent<LineRenderer>().positionCount);
        Assert.Null(player.PowerUps[0]);
        // The turn has passed to the other player.
        Assert.NotSame(player, GM.WhoseTurnIsIt);
    }

    [Fact]
    public void FlingSendsACounterAwayFromTheMouse()
    {
        Host host = Play.Local(4);
        host.Run("click Fling", "wait 3.1");
        Player player = Collect(host, "Fling");
        Select(host, "Fling");
        // With Fling selected, a cell is white exactly when it holds some counter.
        Assert.All(Cells, c => Assert.Equal(c.Counter == true, White(c)));
        Cell target = Cells.First(c => c.Counter && c.Counter.CounterType == Counter.CounterTypes.Player);
        Counter flung = target.Counter;
        Vector3 at = target.transform.position;

        // The pointer sits at (−30, −40) from the counter, 50 units away. Away from it is (30,
        // 40), and 20 times that gives the (600, 800) checked below.
        host.Run($"mouse {at.x - 30} {at.y - 40}", "click " + target.name);
        Vector2 velocity = flung.GetComponent<Rigidbody2D>().velocity;
        Assert.Equal(600f, velocity.x, 1); // away from the mouse, 20 per unit of its distance
        Assert.Equal(800f, velocity.y, 1);
        Assert.Null(player.PowerUps[2]);
        Assert.NotSame(player, GM.WhoseTurnIsIt);
    }

    [Fact]
    public void MutatorButtonsToggleBetweenTickAndTile()
    {
        Host host = Play.Local();
        // Each of the five mutator buttons turns its mutator on and then off again, swapping the
        // button's sprite between tick and tile.
        foreach (string name in new[] { "Floating Blocks", "Bridge Gap", "Bomb", "Gravity", "Fling" })
        {
            var mutator = Play.Get<MutatorNamespace.Mutator>(name + " Mutator");
            host.Run("click " + name);
            Assert.True(mutator.IsEnabled);
            Assert.Equal("tick", Play.Get<Image>(name).sprite.name);
            host.Run("click " + name);
            Assert.False(mutator.IsEnabled);
            Assert.Equal("tile", Play.Get<Image>(name).sprite.name);
        }
    }

    [Fact]
    public void FloatingBlocksFillTheirShareOfEmptyCellsAndClearWhenOff()
    {
        Host host = Play.Local();
        // Two counters are placed first, so the blocks must work around taken cells.
        Moves(host, "0,5 1,5");
        host.Run("slide Floating Blocks Slider 50");
        Assert.Equal("50%", Text("Floating Blocks Label"));
        host.Run("click Floating Blocks");
        Cell[] blocks = Cells.Where(c => c.Counter && c.Counter.CompareTag("FloatingBlock")).ToArray();
        // The share is of all 42 cells, not of the 40 empty ones: 50% of 42 is 21.
        Assert.Equal(21, blocks.Length);
        Assert.All(blocks, c => Assert.Equal(Counter.CounterTypes.Obstacle, c.Counter.CounterType));
        Assert.All(blocks, c => Assert.Equal(Color.grey, c.GetComponent<Image>().color));
        Assert.True(At(0, 5).CompareTag("Cross") && At(1, 5).CompareTag("Circle"));

        // Turning the mutator off removes every block and leaves the players' counters in place.
        host.Run("click Floating Blocks");
        Assert.Null(Find("FloatingBlock"));
        Assert.True(At(0, 5) && At(1, 5));

        // A share over the empty cells fills what is left; power-ups then find no cell, and nothing hangs.
        host.Run("slide Floating Blocks Slider 100");
        // 100% of 42 asks for 42 blocks with only 40 cells free. Within fails the test if that
        // request never returns.
        Within(() => host.Run("click Floating Blocks"));
        Assert.Equal(40, Cells.Count(c => c.Counter && c.Counter.CompareTag("FloatingBlock")));
        // Reset then clears the players' counters and makes the blocks anew, 42 of them on an
        // empty board, which leaves no cell for the enabled power-ups.
        Within(() => host.Run("click Bridge Gap", "click Bomb", "click Fling", "click Reset"));
        Assert.Equal(string.Join(" ", Enumerable.Repeat("FloatingBlock", 42)), Tags());
    }

    /// <summary>Runs the step on another thread and fails if it is not done in 20 s.</summary>
    private static void Within(Action step) => Assert.True(System.Threading.Tasks.Task.Run(step).Wait(TimeSpan.FromSeconds(20)), "the game hung");

    [Fact]
    public void GravitySetsUnsupportedCountersMovingAndHeavyOnesSquash()
    {
        Host host = null;
        Counter hanging = null;
        Cell resting = null;
        // A cell is supported when it has no cell below (the bottom row) or when every cell down
        // to the bottom holds a counter.
        bool Supported(Cell c) => !c.Down.cell || c.Down.cell.Counter && Supported(c.Down.cell);
        // Seeds 1 to 19 are tried at a 30% share until the board has both a resting block with a
        // free cell above it and a hanging block with a free cell below it.
        for (int seed = 1; !hanging || !resting; seed++) // blocks both in the air and on support, with a free cell above
        {
            Assert.True(seed < 20);
            host = Play.Local(seed);
            host.Run("slide Floating Blocks Slider 30", "click Floating Blocks");
            resting = Cells.FirstOrDefault(c => c.Counter && Supported(c) && c.Up.cell && !c.Up.cell.Counter);
            // The hanging block may not sit above resting.Up.cell, since the Cross placed there
            // next would give it support.
            hanging = resting ? Cells.FirstOrDefault(c => c.Counter && c.Down.cell && !c.Down.cell.Counter && c.Down.cell != resting.Up.cell)?.Counter : null;
        }
        Counter block = resting.Counter;
        // A Cross goes on top of the resting block, so that block carries a weight when gravity
        // turns strong.
        host.Run("click " + resting.Up.cell.name);
        bool SetMoving(Counter counter)
        {
            bool moving = false;
            // The counter is polled over three frames, and the result is true if it moved in any
            // of them. A destroyed counter counts as not moving.
            for (int frame = 0; frame < 3; frame++) { host.Run("wait 0"); moving |= counter && counter.IsMoving; }
            return moving;
        }

        host.Run("click Gravity");
        Assert.Equal("Weak", Text("Gravity Label"));
        // Weak gravity, the setting just after turning it on, leaves the hanging block still and
        // the block under the Cross whole.
        Assert.False(SetMoving(hanging));
        Assert.True(block);

        host.Run("slide Gravity Slider 1");
        Assert.Equal("Strong", Text("Gravity Label"));
        // At Strong, the hanging block starts moving and the block under the Cross is squashed and
        // destroyed, while the Cross keeps its cell.
        Assert.True(SetMoving(hanging));
        Assert.False(block);
        Assert.True(resting.Up.cell.Counter.CompareTag("Cross"));
    }

    [Fact]
    public void BridgeGapSliderSetsItsSpawnChance()
    {
        Host host = Play.Local();
        host.Run("slide Bridge Gap Slider 40");
        Assert.Equal("40%", Text("Bridge Gap Label"));
    }

    [Fact]
    public void PowerUpCountersStepDownOneEmptyCellPerTurn()
    {
        Host host = Play.Local();
        host.Run("slide Bridge Gap Slider 100", "click Bridge Gap", "wait 3.1");
        // Turns are played until the bridge gap counter appears, at most 12 of them.
        for (int turn = 0; !Find("BridgeGap"); turn++)
        {
            Assert.True(turn < 12);
            Filler(host);
        }
        Counter powerUp = Find("BridgeGap").Counter;
        int blocked = 0;
        for (int turn = 0; turn < 8; turn++)
        {
            // Each turn the power-up moves into the cell below when that cell is free, and
            // otherwise stays put. Filler avoids its column, so no counter lands in its path.
            Cell from = powerUp.ParentTile;
            Cell below = from.Down.cell;
            bool free = below && !below.Counter;
            blocked += free ? 0 : 1;
            Filler(host, from.Index % 7);
            Assert.Same(free ? below : from, powerUp.ParentTile);
            Assert.Same(powerUp, powerUp.ParentTile.Counter);
            if (free) { Assert.Null(from.Counter); }
        }
        // At most five steps fit in six rows, so eight turns count at least three blocked ones,
        // from a counter below or from the bottom edge.
        Assert.True(blocked > 0);

        // Gravity turned on while a power-up steps down: the step is given up and the next turn is taken.
        bool Stepping(Cell c) => c.Counter && c.Counter.CompareTag("BridgeGap") && c.Down.cell && !c.Down.cell.Counter;
        // Play goes on until some bridge gap has a free cell below it, so its next step is due.
        for (int turn = 0; !Cells.Any(Stepping); turn++)
        {
            Assert.True(turn < 12);
            Filler(host);
        }
        // This takes the lowest free white cell that is not directly beneath a stepping power-up,
        // so the placement does not block the step. A top-row cell has no Up and is tested itself;
        // being empty, it is not stepping.
        Cell place = Cells.Reverse().First(c => !c.Counter && White(c) && !Stepping(c.Up.cell ?? c));
        // Gravity is switched on right after the placement, while the step is under way, and the
        // one-second wait lets everything settle.
        host.Run("click " + place.name, "click Gravity", "wait 1");
        Assert.False(Counter.AreAnyCountersMoving);
        int turns = GM.Turn;
        Filler(host);
        // The next move advances Turn by exactly one, so the given-up step left no turn pending.
        Assert.Equal(turns + 1, GM.Turn);
    }

    [Fact]
    public void EscapeOpensAndClosesTheOptions()
    {
        Host host = Play.Local();
        Assert.Null(Play.Find("Options Menu"));
        host.Run("key Escape");
        Assert.NotNull(Play.Find("Options Menu"));
        Assert.NotNull(Play.Find("SFX Volume"));
        host.Run("key Escape");
        Assert.Null(Play.Find("Options Menu"));
    }

    [Fact]
    public void SidePanelResetsTheMatchQuitsAndGoesToTheMainMenu()
    {
        Host host = Play.Local();
        // The match first gets state to clear: a bridge gap spawn chance of 100%, a scored line, a
        // collected power-up and blocks at 10%.
        host.Run("slide Bridge Gap Slider 100", "click Bridge Gap", "wait 3.1");
        Moves(host, "0,5 0,4 1,5 1,4 2,5 2,4 3,5");
        Player player = Collect(host, "BridgeGap");
        host.Run("slide Floating Blocks Slider 10", "click Floating Blocks");

        host.Run("click Reset");
        foreach (string name in new[] { "Cross", "Circle" })
        {
            Assert.Equal("0", Text(name + " Score"));
            Assert.Equal("Score Streak: +0", Text(name + " Score Streak"));
            Assert.Equal("Block Streak: +0", Text(name + " Block Streak"));
            Assert.Equal(Color.black, Play.Get<Image>(name + " Bridge Gap Icon").color);
        }
        Assert.All(player.PowerUps, Assert.Null);
        // The enabled mutators' counters are made anew: the blocks' share of the cells and a bridge gap.
        Assert.Equal("BridgeGap FloatingBlock FloatingBlock FloatingBlock FloatingBlock", Tags());
        // A reset board has no player counters, so it has no borders.
        Assert.Equal(0, Borders());
        Assert.Same(GM.Cross, GM.WhoseTurnIsIt);
        Assert.Same(GM.Circle, GM.NextPlayersTurn);
        Assert.Equal("0", Text("Current Turn Number"));
        Assert.Equal(Alternating("cross", "circle"), Timeline());
        host.Run("click Cell 3,5");
        Assert.True(At(3, 5).CompareTag("Cross"));
        Assert.Equal("1", Text("Current Turn Number"));
        // A bottom-row counter at 3,5 borders its three neighbours: up, left and right.
        Assert.Equal(3, Borders());

        // Half the board in blocks and nothing else: the new blocks may only reach the old ones' cells if those were emptied.
        host.Run("click Bridge Gap", "click Floating Blocks", "click Reset", "slide Floating Blocks Slider 50", "click Floating Blocks");
        Cell[] before = Cells.Where(c => c.Counter).ToArray();
        // 50% of 42 is 21.
        Assert.Equal(21, before.Length);
        host.Run("click Reset");
        Assert.Equal(string.Join(" ", Enumerable.Repeat("FloatingBlock", 21)), Tags());
        Assert.Contains(before, c => c.Counter);

        host.Run("click Quit");
        // Quit only raises the engine's quit request, which the test can read.
        Assert.True(Engine.QuitRequested);
        host.Run("click Main Menu");
        // The Main Menu scene is then the active one, with its Play button built.
        Assert.Equal("Main Menu", SceneManager.GetActiveScene().name);
        Assert.NotNull(Play.Find("Play"));
    }

    [Fact]
    public void ScrollingOverTheZoneMovesTheMutatorList()
    {
        Host host = Play.Local();
        var list = Play.Get<GridLayoutGroup>("Mutator List");
        var bar = Play.Get<Scrollbar>("Mutator Scrollbar");
        float top = list.transform.position.y;
        // The travel range is one cell height plus one spacing for each child beyond the first
        // five.
        float range = (list.cellSize.y + list.spacing.y) * (list.transform.childCount - 5);
        // With the pointer not over the scrollbar, scrolling leaves the bar at 0.
        host.Run("scroll -1");
        Assert.Equal(0f, bar.value);

        host.Run("hover Mutator Scrollbar", "scroll -1");
        // One notch down over the scrollbar sets the bar to 0.5 and moves the list up by half its
        // range.
        Assert.Equal(0.5f, bar.value, 3);
        Assert.Equal(top + range / 2, list.transform.position.y, 3);
        // Once the pointer leaves, scrolling no longer moves the bar.
        host.Run("leave Mutator Scrollbar", "scroll -1");
        Assert.Equal(0.5f, bar.value, 3);
    }

    [Fact]
    public void CursorShowsThePlayerAndItsHelperFollowsTheMouse()
    {
        Host host = Play.Local();
        Assert.Equal("cross cursor", Cursor.Current.name);
        host.Run("click Cell 0,5");
        Assert.Equal("circle cursor", Cursor.Current.name);
        host.Run("mouse 300 200");
        // The helper icon trails the pointer by (25, 5) and stays hidden while no power-up is
        // selected.
        Assert.Equal(new Vector3(325, 205, 0), Play.Find("Cursor Helper Icon").transform.position);
        Assert.False(Play.Get<Image>("Cursor Helper Icon").enabled);
    }

    [Fact]
    public void ParticleEffectsRemoveThemselvesAfterTheirLifetime()
    {
        Host host = Play.Local(4);
        BombSelected(host);
        host.Run("click Cell 3,4", "wait 0.5");
        // 1 s at a time scale of 1.3 ends after about 0.77 s of waiting, so the effect is still
        // there after 0.5 and gone after 1.0.
        Assert.NotNull(Play.Find("Bomb Particles(Clone)"));
        host.Run("wait 0.5"); // a lifetime of 1 s at the game's time scale of 1.3
        Assert.Null(Play.Find("Bomb Particles(Clone)"));
    }

    [Fact]
    public void TouchingCountersShareABorderColouredByTheLastScorer()
    {
        Host host = Play.Local();
        // Only Cross and Circle counters take borders, as Outline counts them; blocks and
        // power-ups do not.
        bool Taken(Cell c) => c && c.Counter && (c.Counter.CompareTag("Cross") || c.Counter.CompareTag("Circle"));
        // Outline counts each side between a player counter and a board cell without one; board
        // edges give no side.
        int Outline() => Cells.Where(Taken).Sum(c => new[] { c.Up.cell, c.Down.cell, c.Left.cell, c.Right.cell }.Count(n => n && !Taken(n)));
        Color Colour() => Engine.AllObjects().First(go => go.activeInHierarchy && go.name == "Tile Border(Clone)").GetComponent<Image>().color;

        Moves(host, "0,5 2,5");
        // Cross at 0,5 has two open sides (up and right) and Circle at 2,5 has three (up, left and
        // right), making 5.
        Assert.Equal(5, Borders());
        Moves(host, "1,5");
        // Cross at 1,5 closes the two sides facing it and opens one above, 5 − 2 + 1 = 4, so
        // touching counters share no border even when they belong to different players.
        Assert.Equal(4, Borders());
        // No line has been scored yet, so the borders are white.
        Assert.Equal(Color.white, Colour());
        Moves(host, "3,5 0,4 2,4 0,3 3,4 0,2");
        Assert.Equal(Outline(), Borders());
        // Cross's four in column 0, from 0,5 up to 0,2, turns the border red.
        Assert.Equal(Color.red, Colour());
        Moves(host, "6,5 1,4 6,4 1,3 6,3 1,2 6,2");
        Assert.Equal(Outline(), Borders());
        // The last batch ends with Circle's four in column 6, from 6,5 up to 6,2, and the border
        // takes (0, 0.5, 1).
        Assert.Equal(new Color(0, 0.5f, 1), Colour());
    }

    [Fact]
    public void OnlineHostPlacesAndMirrorsThroughItsRpcs()
    {
        Host host = Play.Start();
        // A fresh lobby name, g and twelve hex digits, keeps this lobby apart from any other made
        // in the same run, since lobbies live in memory for the whole run.
        string lobby = "g" + Guid.NewGuid().ToString("N").Substring(0, 12);
        host.Run("click Play", "click Play Online", "type Lobby Name " + lobby, "click Create", "type Host Password password1", "click Confirm");
        Assert.True(MatchmakingSystem.IsHostClient);
        Assert.Equal(SceneEventProgressStatus.Started, NetworkManager.Singleton.SceneManager.LoadScene("Game", LoadSceneMode.Single));
        // One frame passes so the queued scene load takes effect, since loads are applied at the
        // end of a frame.
        host.Run("wait 0");
        Assert.Same(GM.Cross, GM.ChosenPlayer);
        Assert.Equal("cross cursor", Cursor.Current.name);

        host.Run("click Cell 0,5");
        Counter placed = At(0, 5);
        Assert.True(placed.CompareTag("Cross"));
        Assert.Same(GM.Cross, placed.Owner);
        // The counter is owned by the first connected client, the host.
        Assert.Contains(placed.GetComponent<NetworkObject>(), NetworkManager.Singleton.ConnectedClientsList[0].OwnedObjects);
        Assert.Equal(Color.grey, Play.Get<Image>("Cell 0,5").color);
        Assert.Same(GM.Circle, GM.WhoseTurnIsIt);
        Assert.Equal("1", Text("Current Turn Number"));
        host.Run("click Cell 1,5"); // the opponent's turn: not the host's to take
        Assert.Null(At(1, 5));

        host.Run("click Bomb");
        Assert.True(Play.Get<BombMutator>("Bomb Mutator").IsEnabled);
        // The host's Reset clears the board and hands the turn back to Cross.
        host.Run("click Reset");
        Assert.Null(At(0, 5));
        Assert.Same(GM.Cross, GM.WhoseTurnIsIt);
    }
}
