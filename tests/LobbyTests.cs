/*
 * End-to-end tests of the online play menu, driving the running game through text commands such as
 * "click", "type" and "wait" on a Host from Play.Start and checking the UI, the Lobby and Relay
 * services and the network state afterwards. Helpers sign in, open the Lobby menu, host lobbies
 * from the UI, or plant other players' lobbies straight in the service so that searching and
 * joining have something to find. Each test starts from Online() and then follows one feature:
 * creating, hosting, searching, joining, readying, leaving and the host dropping out.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LobbyTests
{
    /// <summary>
    /// Shared by the create and search checks; both refuse names longer than 20 characters with
    /// this same message.
    /// </summary>
    private const string TooLong = "The lobby name is too long. The maximum length is: 20 characters.";
    /// <summary>
    /// Both the host and the join password fields answer a whitespace-only password with this
    /// message.
    /// </summary>
    private const string BadPassword = "The password is invalid. Lowercase or uppercase letters, and digits are all valid.";
    /// <summary>
    /// A 7-character password such as "hunter2" gets this; 8 characters, as in "hunter22", pass.
    /// </summary>
    private const string ShortPassword = "The password is too short. The minimum length is: 8 characters.";

    /// <summary>A fresh start, on the Lobby menu (signed in).</summary>
    private static Host Online()
    {
        Host host = Play.Start();
        host.Run("click Play", "click Play Online");
        return host;
    }

    /// <summary>
    /// An empty password is typed by default, which the tests treat as an open lobby (no lock, no
    /// password check).
    /// </summary>
    private static void HostLobby(Host host, string name, string password = "") =>
        host.Run("type Lobby Name " + name, "click Create", "type Host Password " + password, "click Confirm");

    /// <summary>Runs the commands; answers the error shown (null when none) and closes it.</summary>
    private static string Refused(Host host, params string[] commands)
    {
        // The error text is read before Close is clicked; Close is clicked even when no overlay
        // appeared, so a command list that shows no error returns null.
        host.Run(commands);
        string shown = Play.Find("Error Overlay") ? Text("Error Text") : null;
        host.Run("click Close");
        return shown;
    }

    private static string Text(string name) => Play.Get<TextMeshProUGUI>(name).text;

    /// <summary>
    /// Unlike Play.Find, this is used for objects the tests then expect to be inactive; First
    /// throws if no object has the name.
    /// </summary>
    private static GameObject Any(string name) => Engine.AllObjects().First(go => go.name == name);

    /// <summary>The lobbies in the service with exactly that name.</summary>
    private static List<Lobby> Listed(string name) => LobbyService.Instance.QueryLobbiesAsync(new QueryLobbiesOptions
    { Filters = new() { new QueryFilter(QueryFilter.FieldOptions.Name, name, QueryFilter.OpOptions.EQ) } }).Result.Results;

    /// <summary>
    /// The lobby is fetched again by id, so the list shows current membership in the service's
    /// order, not the state captured when it was created.
    /// </summary>
    private static List<string> Players(Lobby lobby) => LobbyService.Instance.GetLobbyAsync(lobby.Id).Result.Players.Select(p => p.Id).ToList();

    /// <summary>A lobby that another player hosts, as that player's game makes it (signed in under its own id meanwhile).</summary>
    private static Lobby OthersLobby(string name, string password = null, string version = "1293", bool marked = false)
    {
        // The PlayerId property is set by reflection so the lobby's host id is a different player;
        // the real id is saved first and put back after creation, or later UI calls would act as
        // the other player.
        var signedIn = typeof(AuthenticationService).GetProperty(nameof(AuthenticationService.PlayerId));
        string me = AuthenticationService.Instance.PlayerId;
        signedIn.SetValue(AuthenticationService.Instance, "other player of " + name);
        // The Relay join code is stored as Member data and the version as Public data, matching
        // the keys that the game's own hosting writes and that the hosting test reads back.
        var allocation = RelayService.Instance.CreateAllocationAsync(2).Result;
        var data = new Dictionary<string, DataObject>
        {
            { "Unity Relay Join Code", new DataObject(DataObject.VisibilityOptions.Member, RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId).Result) },
            { "Game Version", new DataObject(DataObject.VisibilityOptions.Public, version) },
        };
        // Search is expected to hide lobbies that carry this flag, as the Find7 c case checks.
        if (marked) { data["Marked for Deletion"] = new DataObject(DataObject.VisibilityOptions.Public, "True"); }
        Lobby lobby = LobbyService.Instance.CreateLobbyAsync(name, 2, new CreateLobbyOptions { Password = password, Data = data }).Result;
        signedIn.SetValue(AuthenticationService.Instance, me);
        return lobby;
    }

    [Fact]
    public void PlayOnlineSignsInAndClosingThePlayMenuLeavesTheLobby()
    {
        Host host = Online();
        Assert.NotEmpty(MatchmakingSystem.Singleton.PlayerId);
        Assert.NotNull(Play.Find("Search Bar"));
        HostLobby(host, "Online4");
        host.Run("click Play Back");
        Assert.Null(Play.Find("Lobby Menu"));
        Assert.False(MatchmakingSystem.IsOnline);
        // Closing the Play menu goes further than leaving the menu: the hosted lobby is gone from
        // the service, not just hidden.
        Assert.Empty(Listed("Online4"));
    }

    [Fact]
    public void CreateLobbyRefusesEmptyOrLongNamesAndAnOpenLobbyElseShowsTheHostSettings()
    {
        Host host = Online();
        // A name of only spaces counts as empty, so names are judged after trimming.
        Assert.Equal("Cannot create a lobby without a name.", Refused(host, "type Lobby Name    ", "click Create"));
        // "Create5 twenty chars!" is 21 characters, one over the limit.
        Assert.Equal(TooLong, Refused(host, "type Lobby Name Create5 twenty chars!", "click Create"));
        Assert.Null(Play.Find("Host Settings"));
        // The field holds a leading and a trailing space; trimmed, "Create5 twenty chars" is 7 + 1
        // + 6 + 1 + 5 = 20 characters, exactly the limit, and the settings show the trimmed name.
        host.Run("type Lobby Name  Create5 twenty chars ", "click Create"); // 20 once trimmed
        Assert.Equal("Create5 twenty chars", Text("Lobby Name Setting"));
        Assert.Null(Play.Find("Search Bar"));
        host.Run("click Confirm", "click Lobby Back", "click Play Online");
        // The lobby confirmed above stays joined after backing out to the Play menu, so a second
        // create is refused.
        Assert.Equal("You're already connected to a lobby, cannot create a new one.", Refused(host, "type Lobby Name Other5", "click Create"));
        Assert.Null(Play.Find("Host Settings"));
    }

    [Fact]
    public void ConfirmHostingStartsTheHostAndShowsTheLobby()
    {
        Host host = Online();
        // Cancel returns to the search bar and discards the host settings without creating
        // anything.
        host.Run("type Lobby Name Host6", "click Create", "click Cancel");
        Assert.NotNull(Play.Find("Search Bar"));
        Assert.Null(Play.Find("Host Settings Area"));
        host.Run("click Create", "type Host Password hunter22", "click Confirm");
        Lobby lobby = Listed("Host6").Single();
        Assert.Equal(AuthenticationService.Instance.PlayerId, lobby.HostId);
        Assert.True(lobby.HasPassword);
        Assert.Equal("1293", lobby.Data["Game Version"].Value);
        // Joining the stored code succeeding shows the host really made a Relay allocation and
        // published its code.
        Assert.NotNull(RelayService.Instance.JoinAllocationAsync(lobby.Data["Unity Relay Join Code"].Value).Result);
        Assert.True(NetworkManager.Singleton.IsHost);
        Assert.True(MatchmakingSystem.IsHostClient);
        Assert.Equal("Name: Host6", Text("Connected Lobby Name"));
        Assert.Equal("Password: hunter22", Text("Connected Lobby Password"));
        Assert.Equal(lobby.HostId, Text("Player 1 Name"));
        Assert.Equal("player icon 1", Play.Get<Image>("Player 1 Icon").sprite.name);
    }

    [Fact]
    public void ConfirmHostingRefusesBadPasswordsAndAListedNameThenWaits3s()
    {
        Host host = Online();
        // The lobby is planted before the create step, so the duplicate shows up only when Confirm
        // is clicked.
        OthersLobby("Dup6");
        host.Run("type Lobby Name Dup6", "click Create");
        Assert.Equal(BadPassword, Refused(host, "type Host Password    ", "click Confirm"));
        Assert.Equal(ShortPassword, Refused(host, "type Host Password hunter2", "click Confirm"));
        // With the password field left empty the password checks pass, so the listed name is what
        // gets refused.
        Assert.Equal("The lobby name is being used by another lobby. Please enter a different name.",
            Refused(host, "type Host Password", "click Confirm"));
        // Only the other player's lobby exists and no host was started, so a refusal leaves no
        // trace.
        Assert.Single(Listed("Dup6"));
        Assert.False(NetworkManager.Singleton.IsListening);
        // 2.8 s after the last Confirm the button is still off and after 3.1 s it is back,
        // bracketing a 3 s cooldown.
        host.Run("wait 2.8");
        Assert.False(Play.Get<Button>("Confirm").interactable);
        host.Run("wait 0.3");
        Assert.True(Play.Get<Button>("Confirm").interactable);
    }

    [Fact]
    public void SearchListsMatchingLobbiesHidingDeletedAndOtherVersions()
    {
        Host host = Online();
        Lobby open = OthersLobby("Find7 a");
        OthersLobby("Find7 b", "hunter22");
        OthersLobby("Find7 c", marked: true);
        OthersLobby("Old7", version: "1292");
        OthersLobby("New7", version: "1294");

        // The lowercase "find7" matches both "Find7 a" and "Find7 b" (Find7 c is hidden by its
        // mark), and in Z to A order the passworded "Find7 b" comes first and shows locked.
        host.Run("type Lobby Name find7", "click Search"); // names Z to A, as the search asks
        Assert.Equal("locked", Play.Get<Image>("Result 1 Lock").sprite.name);
        Assert.Equal(new[] { "Find7 a", "unlocked", "1/2", open.Id },
            new[] { Text("Result 2 Name"), Play.Get<Image>("Result 2 Lock").sprite.name, Text("Result 2 Players"), Text("Result 2 Id") });
        Assert.Null(Play.Find("Result 3"));
        Assert.Null(Play.Find("Search Results Message"));

        // Waiting 3 s first clears the search cooldown; an older-version lobby yields no error,
        // only the "no lobbies" message.
        Assert.Null(Refused(host, "wait 3", "type Lobby Name Old7", "click Search"));
        Assert.Null(Play.Find("Result 1"));
        Assert.Equal("No lobbies were found", Text("Search Results Message"));

        // Only a newer-version match raises an error; the lobby is still left out of the results.
        Assert.Equal("Lobbies were found that are running on a newer version of the game. Please update the game at: www.game-updates.example.",
            Refused(host, "wait 3", "type Lobby Name New7", "click Search"));
        Assert.Null(Play.Find("Result 1"));
    }

    [Fact]
    public void SearchRefusesBadNamesWhileInALobbyAndMoreThanOncePer3s()
    {
        Host host = Online();
        Assert.Equal("Cannot search for a lobby without a name.", Refused(host, "click Search"));
        Assert.Equal(TooLong, Refused(host, "type Lobby Name Search7 is far too long", "click Search"));
        host.Run("type Lobby Name Search7", "click Search");
        // A second search inside the cooldown is not clicked at all; Run answers with the
        // not-interactable message instead.
        Assert.Equal("Search is not interactable", host.Run("click Search"));
        host.Run("wait 2.8");
        Assert.False(Play.Get<Button>("Search").interactable);
        host.Run("wait 0.3");
        HostLobby(host, "Search7");
        host.Run("click Lobby Back", "click Play Online");
        // The lobby check applies even to an empty name, since no name is typed here.
        Assert.Equal("Please leave the current lobby before searching for another.", Refused(host, "click Search"));
    }

    [Fact]
    public void JoinSignsInJoinsTheRelayStartsTheClientAndShowsTheLobby()
    {
        Host host = Online();
        Lobby other = OthersLobby("Join8", "hunter22");
        host.Run("type Lobby Name Join8", "click Search", "click Result 1", "type Join Password hunter22", "click Join");
        Assert.True(MatchmakingSystem.IsJoiningClient);
        Assert.True(NetworkManager.Singleton.IsClient);
        Assert.False(NetworkManager.Singleton.IsHost);
        // The host stays first and the joining player is added second, which is also why the UI
        // shows this player in slot 2.
        Assert.Equal(new[] { other.HostId, AuthenticationService.Instance.PlayerId }, Players(other));
        Assert.Null(Play.Find("Search Results"));
        Assert.Equal("Name: Join8", Text("Connected Lobby Name"));
        Assert.Equal(AuthenticationService.Instance.PlayerId, Text("Player 2 Name"));

        // In the match (loaded as the host's scene load reaches the client), Main Menu leaves and loads the menu.
        SceneManager.LoadScene("Game");
        // Scene loads apply on a later frame, so the zero waits let the Game scene and then the
        // menu scene load take effect before clicking and before checking.
        host.Run("wait 0", "click Main Menu", "wait 0");
        Assert.Equal("Main Menu", SceneManager.GetActiveScene().name);
        Assert.False(MatchmakingSystem.IsOnline);
        // Leaving the match removes this player from the service lobby, leaving just the host.
        Assert.Equal(new[] { other.HostId }, Players(other));
    }

    [Fact]
    public void JoinAfterLeavingAHostedLobbyStartsAClient()
    {
        Host host = Online();
        OthersLobby("Again8");
        HostLobby(host, "Mine8");
        // Leave shuts the host down first; without that the join would find the player still
        // acting as host.
        host.Run("click Leave", "type Lobby Name Again8", "click Search", "click Result 1", "click Join");
        Assert.True(MatchmakingSystem.IsJoiningClient);
        Assert.False(NetworkManager.Singleton.IsHost);
        Assert.True(NetworkManager.Singleton.IsClient);
    }

    [Fact]
    public void JoinRefusesNoSelectionAndBadPasswordsAndARefusedJoinBringsTheResultsBack()
    {
        Host host = Online();
        Lobby other = OthersLobby("Refuse8", "hunter22");
        host.Run("type Lobby Name Refuse8", "click Search", "click Result 1", "click Lobby Back", "click Play Online");
        // Going back and reopening the menu dropped the earlier click on Result 1, so Join has no
        // selection.
        Assert.Equal("Please select a lobby to join.", Refused(host, "click Join")); // the selection went with the menu
        host.Run("click Result 1");
        Assert.Equal(BadPassword, Refused(host, "type Join Password    ", "click Join"));
        Assert.Equal(ShortPassword, Refused(host, "type Join Password hunter2", "click Join"));
        // "hunter23" passes the format checks but is the wrong password, so the service refuses it
        // and the player is back on the results list, not joined.
        host.Run("type Join Password hunter23", "click Join");
        Assert.False(MatchmakingSystem.IsOnline);
        Assert.Single(Players(other));
        Assert.NotNull(Play.Find("Search Bar"));
        Assert.NotNull(Play.Find("Result 1"));
        Assert.Null(Play.Find("Joining Message"));
    }

    [Fact]
    public void ReadyFlipsThePlayersToggleAndAloneTheMatchDoesNotStart()
    {
        Host host = Online();
        HostLobby(host, "Ready9");
        // With one player nobody else is ready, so even after a second the scene stays on Main
        // Menu.
        host.Run("click Ready", "wait 1");
        Assert.True(Play.Get<Toggle>("Player 1 Ready").isOn);
        Assert.True(GameLobby.Singleton.IsReady);
        Assert.Equal("Main Menu", SceneManager.GetActiveScene().name);
        host.Run("click Ready");
        Assert.False(Play.Get<Toggle>("Player 1 Ready").isOn);
        Assert.False(GameLobby.Singleton.IsReady);
    }

    [Fact]
    public void LeaveDeletesTheHostsLobbyOrRemovesTheClientAndShowsTheSearchBar()
    {
        Host host = Online();
        HostLobby(host, "Leave10");
        host.Run("click Ready", "click Leave");
        // When the host leaves, the lobby is deleted, not handed over.
        Assert.Empty(Listed("Leave10"));
        Assert.False(MatchmakingSystem.IsOnline);
        Assert.NotNull(Play.Find("Search Bar"));
        Assert.Null(Play.Find("Lobby Details"));
        // The player slot is hidden and reset to its default name and an unchecked toggle, so a
        // reused slot shows no stale data.
        Assert.False(Any("Player 1 Details").activeSelf);
        Assert.Equal("Player", Any("Player 1 Name").GetComponent<TextMeshProUGUI>().text);
        Assert.False(Any("Player 1 Ready").GetComponent<Toggle>().isOn);

        // A fresh Online() in the same test starts the client case from the menu again.
        host = Online();
        Lobby other = OthersLobby("Leave10 client");
        host.Run("type Lobby Name Leave10 client", "click Search", "click Result 1", "click Join", "click Leave");
        Assert.Equal(new[] { other.HostId }, Players(other));
        Assert.False(MatchmakingSystem.IsOnline);
        Assert.NotNull(Play.Find("Search Bar"));
        Assert.False(Any("Player 2 Details").activeSelf);
    }

    [Fact]
    public void HostsDisconnectShowsItsMessageAndLeavesTheLobby()
    {
        Host host = Online();
        HostLobby(host, "Drop10");
        // Disconnecting the server's own client id is how the test makes the host's connection
        // drop.
        NetworkManager.Singleton.DisconnectClient(NetworkManager.ServerClientId); // the host's connection drops
        // "show" adds no action; it lets Refused read the message the disconnect raised and close
        // it.
        Assert.Equal("The host has disconnected, leaving the lobby...", Refused(host, "show"));
        Assert.Empty(Listed("Drop10"));
        Assert.Null(Play.Find("Lobby Details"));
        Assert.NotNull(Play.Find("Search Bar"));
    }
}
