/*
 * Drives the main menu through Play.Start and typed Host commands, then checks positions, texts
 * and statics: cursor, menu grid sliding, quitting, the SFX volume option and how it persists,
 * leaving an online lobby for a local match, the error overlay, and the falling background
 * counters. Play.Start resets the game's static fields but not PlayerPrefs, so the volume test
 * writes the saved value back before it ends.
 */
using System;
using System.Reflection;
using System.Linq;
using TMPro;
using Unity.Netcode;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MainMenuTests
{
    /// <summary>Any object of that name, active or not.</summary>
    private static GameObject Any(string name) => Engine.AllObjects().First(go => go.name == name);

    [Fact]
    public void MainMenuSetsTheCursorOpensPlayAndQuits()
    {
        Host host = Play.Start();
        Assert.Equal("default cursor", Cursor.Current.name);
        Transform grid = Any("Play Menu Grid").transform, mainGrid = Any("Main Menu Grid").transform;
        // Taken before opening, so the open position is checked relative to wherever the layout
        // put the grid.
        float closedX = grid.position.x;
        host.Run("click Play");
        Assert.NotNull(Play.Find("Play Local"));
        Assert.Equal(closedX - 300, grid.position.x); // one level deep: one cell width to the left
        // 660 is 960 - 300, one cell width left of the main grid's resting x.
        Assert.Equal(660, mainGrid.position.x); // the main menu steps aside by as much
        host.Run("click Play Back");
        Assert.Equal(960, mainGrid.position.x);
        // Reopening after Back lands at the same x, so the offsets do not pile up.
        host.Run("click Play");
        Assert.Equal(closedX - 300, grid.position.x);
        host.Run("click Quit");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void OptionsSliderSetsSavesAndLoadsTheSfxVolume()
    {
        Host host = Play.Start();
        // The slider runs 0 to 100, and the static holds the fraction: 40 becomes 0.4.
        host.Run("click Options", "slide SFX Volume 40");
        Assert.Equal("40", Play.Get<TextMeshProUGUI>("SFX Volume Text").text);
        Assert.Equal(0.4f, OptionsMenu.SFXVolume, 3);
        host.Run("click Options Back");
        // The value reaches PlayerPrefs only once Options Back is clicked.
        Assert.Equal(0.4f, PlayerPrefs.GetFloat("SFX Volume"), 3);

        host = Play.Start(); // a new run: only the saved value is left
        host.Run("click Options");
        Assert.Equal(40f, Play.Get<Slider>("SFX Volume").value, 3);

        host.Run("click Options Back");
        // Setting the static back to 1 shows that the counter's 0.4 comes from PlayerPrefs, not
        // from the static left over from the Options menu.
        OptionsMenu.SFXVolume = 1f;
        host.Run("click Play", "click Play Local", "click Cell 0,5");
        AudioSource spawnSound = Play.Cell(0, 5).Counter.GetComponent<AudioSource>();
        Assert.Equal("counter spawned", spawnSound.LastPlayed.name);
        Assert.Equal(0.4f, spawnSound.volume, 3); // loaded by the Pause menu

        // Restores PlayerPrefs, which Play.Start leaves alone, so later tests do not start at 0.4.
        PlayerPrefs.SetFloat("SFX Volume", 1f);
        OptionsMenu.SFXVolume = 1f;
    }

    [Fact]
    public void PlayLocalLeavesTheLobbyAndLoadsTheGameOffline()
    {
        Host host = Play.Start();
        host.Run("click Play", "click Play Online", "type Lobby Name Local3", "click Create", "click Confirm");
        Assert.True(MatchmakingSystem.IsOnline);
        host.Run("click Lobby Back", "click Play Local");
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.False(MatchmakingSystem.IsOnline);
        Assert.False(NetworkManager.Singleton.IsListening);
        // Looks the lobby up by name on the Lobby service, so the test sees it deleted there and
        // not only left locally; Result blocks until the query finishes.
        var query = new QueryLobbiesOptions { Filters = new() { new QueryFilter(QueryFilter.FieldOptions.Name, "Local3", QueryFilter.OpOptions.EQ) } };
        Assert.Empty(LobbyService.Instance.QueryLobbiesAsync(query).Result.Results);
        // Each load runs the lobby's Awake again, and its scene handler stays added once.
        host.Run("click Main Menu", "click Play", "click Play Local");
        // sceneLoaded is SceneManager's private static event field, so it is read through
        // reflection.
        var loaded = (Delegate)typeof(SceneManager).GetField("sceneLoaded", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        // Two loads with a single subscription from the lobby mean that a duplicate handler would
        // fail here.
        Assert.Single(loaded.GetInvocationList(), handler => handler.Target == GameLobby.Singleton);
    }

    [Fact]
    public void ErrorMessageShowsUntilClose()
    {
        Host host = Play.Start();
        Assert.Null(Play.Find("Error Overlay"));
        // The search runs with an empty lobby name, and waiting lets the failure reach the
        // overlay.
        host.Run("click Play", "click Play Online", "click Search", "wait 5");
        Assert.Equal("Cannot search for a lobby without a name.", Play.Get<TextMeshProUGUI>("Error Text").text);
        host.Run("click Close");
        Assert.Null(Play.Find("Error Overlay"));
    }

    [Fact]
    public void BackgroundCountersFallParkAndAreReusedFromAPoolOf120()
    {
        Host host = Play.Start();
        BackgroundCounter first = Play.Find("Background").GetComponentInChildren<BackgroundCounter>();
        float startY = first.transform.position.y;
        host.Run("wait 1");
        Assert.Equal(startY - 60, first.transform.position.y, 0); // 60 units a second
        // At 60 units a second, one second of falling moves the counter 60 down; the tolerance of
        // 0 decimals allows for frame steps.
        Assert.Equal(5, Play.Find("Background").GetComponentsInChildren<BackgroundCounter>().Length); // 0.3 s and 1 s timers: 4 + 1 so far

        // At 25 s the first counter has left the screen and is parked far off at (-100000,
        // -100000).
        host.Run("wait 24");
        Assert.False(first.IsOnScreen);
        Assert.Equal(new Vector2(-100000, -100000), (Vector2)first.transform.position);

        // At 60 s the pool has stopped growing at 120.
        host.Run("wait 35");
        BackgroundCounter[] pool = Play.Find("Background").GetComponentsInChildren<BackgroundCounter>();
        Assert.Equal(120, pool.Length);
        Assert.Contains(pool, c => c.IsOnScreen); // all 120 spawned by 30 s would be parked by now unless reused
    }
}
