/// <summary>
/// Offers local and online play. Online play awaits authentication before opening the submenu, and
/// closing this menu while in a lobby invokes MatchmakingSystem.DisconnectClient, to which
/// LobbyMenu subscribes ClearLobbyDetails.
/// </summary>
public class PlayMenu : Menu {

    private MatchmakingSystem matchmakingSystem = null;
    private GameLobby gameLobby = null;

    public override void Close()
    {
        base.Close();

        // Close the connection to the current lobby when not pressing the Start or Join button.
        if (gameLobby.ConnectedLobby != null)
        {
            matchmakingSystem.DisconnectClient();
        }
    }

    public void OnPlayLocal() {
        matchmakingSystem.PlayLocalMatch();
    }
    public async void OnPlayOnline() {
        // Ignores a second click while the submenu is already open.
        if (subMenu.gameObject.activeSelf) { return; }

        await matchmakingSystem.Authenticate();
        subMenu.Open();
    }

    protected override void Start() {
        base.Start();

        matchmakingSystem = MatchmakingSystem.Singleton ?? FindAnyObjectByType<MatchmakingSystem>();
        gameLobby = GameLobby.Singleton ?? FindAnyObjectByType<GameLobby>();
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        StopAllCoroutines();
    }
}
