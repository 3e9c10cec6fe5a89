/*
 * Keeps one matchmaking object alive across scene loads. It signs the player in anonymously with
 * Unity Services, then either hosts a lobby backed by a Relay allocation and starts the Netcode
 * host, or joins a lobby by id, reads its Relay join code and starts the Netcode client. Static
 * flags record whether the game is online and in which role; the Disconnect method behind the
 * DisconnectClient delegate resets them and shuts the network down. Scene changes go through
 * LoadScene: offline through Unity's SceneManager, online only from the host through the Netcode
 * scene manager. After each load the completion handlers re-run Awake and Start to refresh scene
 * references and unload any scene queued by an additive load.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Collections;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Networking.Transport;
using Unity.Networking.Transport.Relay;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// One instance is kept through Singleton. The static IsOnline, IsHostClient and IsJoiningClient
/// flags describe the current session for all callers and return to false in Disconnect.
/// </summary>
public class MatchmakingSystem : NetworkBehaviour
{
    /// <summary>
    /// Stays empty until Authenticate signs in, and Authenticate treats a non-empty value as
    /// already signed in.
    /// </summary>
    public string PlayerId { get; private set; } = "";
    /// <summary>
    /// Set to 0 when hosting. A joining client gets lobby.Players.Count - 1, so the second player
    /// in a two-player lobby gets 1.
    /// </summary>
    public int PlayerIndex { get; private set; } = 0;
    /// <summary>
    /// The default value 100000 means no Netcode client id has been assigned yet. The host takes
    /// its id from ConnectedClientsList, and a joining client gets its id through
    /// ShareNetworkIdNonHostClientRpc.
    /// </summary>
    public ulong PlayerNetworkId { get; private set; } = DefaultPlayerNetworkId;

    public delegate void DisconnectEvent();

    /// <summary>
    /// Awake points this at Disconnect, and callers leave the session through it. It stays null on
    /// a duplicate instance that Awake destroys before the assignment, which is why OnDestroy
    /// checks it.
    /// </summary>
    public DisconnectEvent DisconnectClient { get; set; } = null;

    /// <summary>
    /// Key for the Relay join code in the lobby data. It is stored with member visibility, so
    /// JoinGame can read it only after the join has succeeded.
    /// </summary>
    private string relayJoinCodeKey = "Unity Relay Join Code";

    private UnityTransport transport = null;

    /// <summary>
    /// Minimum and maximum are both 2, so the lobby range and the player count are fixed at two
    /// players.
    /// </summary>
    private const int minimumGamePlayers = 2;
    private const int maximumGamePlayers = 2;
    public int MinimumGamePlayers { get { return minimumGamePlayers; } private set { } } //Used in the lobby menu script.
    public int MaximumGamePlayers { get { return maximumGamePlayers; } private set { } } //Used in the lobby menu script.

    /// <summary>
    /// The host driver binds and listens through the Relay. The joining driver below connects
    /// through it. LateUpdate updates whichever one matches the current role.
    /// </summary>
    private NetworkConnection hostClientConnection = new NetworkConnection();
    private NetworkDriver hostClientDriver = new NetworkDriver();

    private NetworkConnection joiningClientConnection = new NetworkConnection();
    private NetworkDriver joiningClientDriver = new NetworkDriver();

    /// <summary>
    /// Counts the other clients connected to this host. PlayOnlineMatch needs at least one.
    /// </summary>
    private int connectedClients = 0;

    public static MatchmakingSystem Singleton { get; private set; } = null;
    public static bool IsOnline { get; private set; } = false;
    public static bool IsHostClient { get; private set; } = false;
    public static bool IsJoiningClient { get; private set; } = false;

    public static ulong DefaultPlayerNetworkId { get; private set; } = 100000;

    /// <summary>
    /// Set while Authenticate is running, so that a second call in that time returns at once
    /// instead of signing in again.
    /// </summary>
    private bool authenticationInProgress = false;

    private GameLobby gameLobby = null;

    [Header("Lobby Variables")]
    [SerializeField] [Tooltip("The maximum number of players allowed within a single lobby.")]
    [Range(1, maximumGamePlayers)] private int maximumLobbyPlayers = maximumGamePlayers;

    /// <summary>
    /// Written as a string into public lobby data. SearchForLobby drops lobbies whose stored
    /// version differs from this one.
    /// </summary>
    const int gameVersion = 1293;
    const string gameVersionKey = "Game Version";

    public static float GameVersion { get { return gameVersion; } private set { } }

    /// <summary>
    /// Stays true while Disconnect runs, so a nested call through DisconnectClient returns at once.
    /// </summary>
    bool isDisconnecting = false;

    [Header("Scene Variables")]
    [SerializeField] [Tooltip("The scene for the game's main menu.")] private string mainMenuScene = "";
    [SerializeField] [Tooltip("The scene in which the players will play the game.")] private string gameplayScene = "";

    /// <summary>
    /// Each pair holds the scene that was active when an additive load began and the name of the
    /// scene being loaded. When that name finishes loading, the paired old scene is unloaded.
    /// </summary>
    List<KeyValuePair<Scene, string>> scenesToUnload = new List<KeyValuePair<Scene, string>>();

    private LobbyMenu lobbyMenu = null;

    private ErrorMessage errorMessage = null;

    private void Awake()
    {
        // Awake also runs again from the scene-load handlers. There Singleton is already this
        // instance, so the call only refreshes references and reassigns DisconnectClient.
        if (Singleton && Singleton != this)
        {
            Destroy(gameObject);
            return;
        }

        Singleton = this;

        // Looks up only the references that are missing. References destroyed with the previous
        // scene test as false and are found again in the new one.
        FindComponents();

        DisconnectClient = Disconnect;

        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Called by hand right after Awake in the scene-load handlers.
    /// </summary>
    private void Start() //Only called on the first scene load because "DontDestroyOnLoad" is used.
    {

    }

    private void LateUpdate()
    {
        // Updates the Relay driver once per frame after the other updates.
        UpdateClient();
    }

    private void FindComponents()
    {
        if (!transport)
        {
            transport = FindAnyObjectByType<UnityTransport>();
        }

        if (!gameLobby)
        {
            gameLobby = GameLobby.Singleton ?? FindAnyObjectByType<GameLobby>();
        }

        if (!lobbyMenu)
        {
            // Includes inactive objects, so a lobby menu on a disabled object is still found.
            lobbyMenu = FindAnyObjectByType<LobbyMenu>(FindObjectsInactive.Include);
        }

        if (!errorMessage)
        {
            errorMessage = ErrorMessage.Singleton ?? FindAnyObjectByType<ErrorMessage>();
        }
    }

    public override void OnDestroy()
    {
        // Teardown runs in this order: leave the session, stop the heartbeat coroutine, release
        // the drivers, then shut down Netcode.
        base.OnDestroy();

        if (DisconnectClient != null)
        {
            DisconnectClient();
        }

        StopAllCoroutines();
        DisposeNetworkDriverData();
        NetworkShutdown();
    }

    //Button Calls ---------------------------------------------------------------
    public void PlayLocalMatch()
    {
        // A local match is refused while a lobby is being hosted or joined, and a message is shown
        // instead.
        if (gameLobby.HostingInProgress || gameLobby.JoiningInProgress)
        {
            errorMessage.SetMessage("Please leave the current lobby before starting a local match.");
            return;
        }

        // Leaves any online session. Disconnect returns at once if the game is already offline.
        DisconnectClient();

        DisposeNetworkDriverData();
        NetworkShutdown();

        // Taken off first, so a later local match does not add the handler again.
        SceneManager.sceneLoaded -= SceneLoadEventCompleted;
        SceneManager.sceneLoaded += SceneLoadEventCompleted;
        // IsOnline is now false, so LoadScene takes the offline SceneManager branch. The
        // sceneLoaded handler then refreshes references after the load.
        LoadScene(gameplayScene, LoadSceneMode.Single);
    }

    public bool PlayOnlineMatch()
    {
        // Only a host with at least one other client may start. The result is true only if the
        // Netcode scene load actually started.
        if (!IsHostClient || connectedClients < 1)
        {
            return false;
        }

        return LoadScene(gameplayScene, LoadSceneMode.Single);
    }

    public void LoadMainMenu()
    {
        if (IsJoiningClient)
        {
            // Passing true makes the host run its own DisconnectClient before loading, so its menu
            // load also goes offline. The mode is sent as an int and decoded in the RPC by
            // comparing it with Additive's hash.
            bool disconnectJoiningClients = true;
            LoadSceneServerRpc(mainMenuScene, LoadSceneMode.Single.GetHashCode(), disconnectJoiningClients);
            // The host loads its menu offline, so the joining client leaves and loads its own.
            DisconnectClient();
            LoadScene(mainMenuScene, LoadSceneMode.Single);
            return;
        }

        if (IsOnline)
        {
            DisconnectClient();
        }

        // After DisconnectClient both IsOnline and IsHostClient are false, so a host that has just
        // left also loads the menu here through the offline branch.
        if (!IsOnline || IsHostClient)
        {
            LoadScene(mainMenuScene, LoadSceneMode.Single);
        }
    }
    //-----------------------------------------------------------------------

    public async Task Authenticate()
    {
        // A call made while another one is in progress returns before that sign-in has finished,
        // so PlayerId may still be empty for that caller.
        if (PlayerId != "" || authenticationInProgress)
        {
            return;
        }

        authenticationInProgress = true;

        InitializationOptions authenticationOptions = new InitializationOptions();

        // Services are initialised only once. Later calls skip straight to the sign-in check.
        if (UnityServices.State == ServicesInitializationState.Uninitialized)
        {
            await UnityServices.InitializeAsync(authenticationOptions);
        }

        // Without an authentication instance the flag is cleared and PlayerId stays empty, so a
        // later call can try again.
        if (AuthenticationService.Instance == null)
        {
            authenticationInProgress = false;
            return;
        }

        if (AuthenticationService.Instance.IsSignedIn == false)
        {
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
        }

        PlayerId = AuthenticationService.Instance.PlayerId;

        authenticationInProgress = false;
    }

    public async Task<Lobby> HostGame(string lobbyName, string lobbyPassword)
    {
        // A player already in a lobby gets that lobby back, and no new one is created.
        if (gameLobby.ConnectedLobby != null)
        {
            return gameLobby.ConnectedLobby;
        }

        if (string.IsNullOrEmpty(lobbyName))
        {
            return null;
        }

        // Uses an exact-name query. SearchForLobby has already dropped lobbies that are marked for
        // deletion or on another version, so those never block the name.
        List<Lobby> openLobbies = await SearchForLobby(lobbyName, QueryFilter.OpOptions.EQ);

        foreach (Lobby openLobby in openLobbies)
        {
            // The names are compared in lower case, so "Arena" clashes with "arena".
            if (openLobby.Name.ToLower() == lobbyName.ToLower())
            {
                errorMessage.SetMessage("The lobby name is being used by another lobby. Please enter a different name.");
                lobbyMenu.StartCreateLobbyCooldown();

                return null;
            }
        }

        Allocation hostAllocation = await RelayService.Instance.CreateAllocationAsync(maximumLobbyPlayers);

        var relayServerData = new RelayServerData(hostAllocation, "udp");

        var settings = new NetworkSettings();
        settings.WithRelayParameters(ref relayServerData, 3000);
        // The old drivers are released before a new host driver replaces them.
        DisposeNetworkDriverData();
        hostClientDriver = NetworkDriver.Create(settings);

        // Bind and Listen return 0 on success. On any other code the method returns null before a
        // lobby exists.
        if (hostClientDriver.Bind(NetworkEndPoint.AnyIpv4) != 0)
        {
            return null;
        }

        if (hostClientDriver.Listen() != 0)
        {
            return null;
        }

        // The join code is fetched first because it has to go into the lobby data at creation.
        string relayJoinCode = await RelayService.Instance.GetJoinCodeAsync(hostAllocation.AllocationId);

        // The join code is visible only to members, while the version is public so that lobby
        // queries can filter on it.
        CreateLobbyOptions hostingOptions = new CreateLobbyOptions
        {
            IsPrivate = false,
            Data = new Dictionary<string, DataObject>
            {
                { relayJoinCodeKey, new DataObject(DataObject.VisibilityOptions.Member, value: relayJoinCode) },
                { gameVersionKey, new DataObject(DataObject.VisibilityOptions.Public, value: gameVersion.ToString())}
            }
        };

        // An empty string means no password, so the lobby is created without one.
        if (lobbyPassword != "")
        {
            hostingOptions.Password = lobbyPassword;
        }

        Lobby lobby = await LobbyService.Instance.CreateLobbyAsync(lobbyName, maximumLobbyPlayers, hostingOptions);

        if (lobby == null)
        {
            return null;
        }

        // Pings the lobby every 20 real-time seconds until StopAllCoroutines runs in Disconnect or
        // OnDestroy.
        StartCoroutine(HeartbeatLobbyCoroutine(lobby.Id, 20));

        transport.SetHostRelayData(hostAllocation.RelayServer.IpV4, (ushort)hostAllocation.RelayServer.Port,
            hostAllocation.AllocationIdBytes, hostAllocation.Key, hostAllocation.ConnectionData); //Last input = "isSecure" for DTLS encryptions.

        // StartHost runs only if this NetworkManager is not already hosting.
        if (NetworkManager && !NetworkManager.IsHost)
        {
            NetworkManager.StartHost();
        }

        // The role flags must be set before InitialiseNetworkVariables, which chooses its handlers
        // by IsHostClient.
        IsHostClient = true;
        IsOnline = true;
        PlayerIndex = 0;

        InitialiseNetworkVariables();

        return lobby;
    }

    public async Task<List<Lobby>> SearchForLobby(string lobbyName, QueryFilter.OpOptions nameQueryFilter)
    {
        // Returns at most three lobbies whose name matches lobbyName under the given operator,
        // ordered by name.
        var lobbyQueryOptions = new QueryLobbiesOptions { Count = 3, Filters = new() { new QueryFilter(QueryFilter.FieldOptions.Name, lobbyName, nameQueryFilter) }, Order = new() { new QueryOrder(false, QueryOrder.FieldOptions.Name) } };

        QueryResponse openLobbies = await LobbyService.Instance.QueryLobbiesAsync(lobbyQueryOptions);

        // Entries are removed in place. After each Remove, i is decremented so the element that
        // shifted into slot i is not skipped. For example, removing index 1 of three moves the old
        // index 2 to 1, which is checked next.
        for (int i = 0; i < openLobbies.Results.Count; i++)
        {
            // Lobbies without any data are kept unchecked.
            if (openLobbies.Results[i].Data == null)
            {
                continue;
            }

            // A lobby is removed when its deletion flag equals true.ToString(), the string "True".
            if (openLobbies.Results[i].Data.ContainsKey(gameLobby.MarkedForDeletionKey) && openLobbies.Results[i].Data[gameLobby.MarkedForDeletionKey].Value == true.ToString())
            {
                openLobbies.Results.Remove(openLobbies.Results[i]);
                i--;
                continue;
            }

            // Lobbies without a version key are kept, but those with an empty version value are
            // removed.
            if (!openLobbies.Results[i].Data.ContainsKey(gameVersionKey))
            {
                continue;
            }

            if (string.IsNullOrEmpty(openLobbies.Results[i].Data[gameVersionKey].Value))
            {
                openLobbies.Results.Remove(openLobbies.Results[i]);
                i--;
                continue;
            }

            int lobbyVersion = gameLobby.ConvertStringToInt(openLobbies.Results[i].Data[gameVersionKey].Value);

            // Any mismatch is removed. Only a newer version also shows the update message: "1294"
            // shows it, while "1200" is dropped silently.
            if (lobbyVersion != gameVersion)
            {
                if (lobbyVersion > gameVersion)
                {
                    errorMessage.SetMessage("Lobbies were found that are running on a newer version of the game. Please update the game at: www.game-updates.example.");
                }

                openLobbies.Results.Remove(openLobbies.Results[i]);
                i--;
                continue;
            }
        }

        return openLobbies.Results;
    }

    public async Task<Lobby> JoinGame(string lobbyId, string lobbyPassword)
    {
        // Any current session is left before joining another.
        DisconnectClient();

        JoinLobbyByIdOptions joinOptions = new JoinLobbyByIdOptions();

        if (lobbyPassword != "")
        {
            joinOptions.Password = lobbyPassword;
        }

        Lobby lobby = await LobbyService.Instance.JoinLobbyByIdAsync(lobbyId, joinOptions);

        if (lobby == null)
        {
            return null;
        }

        // A lobby flagged for deletion is treated as a failed join, and no Relay allocation is
        // requested for it.
        if (lobby.Data != null && lobby.Data.ContainsKey(gameLobby.MarkedForDeletionKey) && lobby.Data[gameLobby.MarkedForDeletionKey].Value == true.ToString())
        {
            return null;
        }

        // The join code is member-only data, readable now that this player has joined the lobby.
        JoinAllocation playerAllocation = await RelayService.Instance.JoinAllocationAsync(lobby.Data[relayJoinCodeKey].Value);

        var relayServerData = new RelayServerData(playerAllocation, "udp");

        var settings = new NetworkSettings();
        settings.WithRelayParameters(ref relayServerData, 3000);
        // Both drivers are released before the joining driver is created.
        DisposeNetworkDriverData();
        joiningClientDriver = NetworkDriver.Create(settings);

        if (joiningClientDriver.Bind(NetworkEndPoint.AnyIpv4) != 0)
        {
            return null;
        }

        joiningClientConnection = joiningClientDriver.Connect();

        // Unlike the host call, this one also passes the host's connection data so the client can
        // reach it through the Relay.
        transport.SetClientRelayData(playerAllocation.RelayServer.IpV4, (ushort)playerAllocation.RelayServer.Port,
            playerAllocation.AllocationIdBytes, playerAllocation.Key, playerAllocation.ConnectionData, playerAllocation.HostConnectionData); //Last input = "isSecure" for DTLS encryptions.

        if (NetworkManager && !NetworkManager.IsClient)
        {
            NetworkManager.StartClient();
        }

        IsJoiningClient = true;
        IsOnline = true;
        // Treats the joining player as the last entry in the lobby's player list.
        PlayerIndex = lobby.Players.Count - 1;

        InitialiseNetworkVariables();

        return lobby;
    }

    /// <summary>
    /// Only the host subscribes to connection and scene-load events. A joining client removes them,
    /// so only the host counts clients and unloads queued scenes over the network.
    /// </summary>
    private void InitialiseNetworkVariables()
    {
        if (!NetworkManager)
        {
            return;
        }

        if (IsHostClient)
        {
            // Taken off first, so hosting again after leaving does not add the handlers twice.
            NetworkManager.OnClientConnectedCallback -= AnotherClientConnected;
            NetworkManager.OnClientDisconnectCallback -= AnotherClientDisconnected;
            NetworkManager.SceneManager.OnLoadEventCompleted -= SceneLoadEventCompleted;
            NetworkManager.OnClientConnectedCallback += AnotherClientConnected;
            NetworkManager.OnClientDisconnectCallback += AnotherClientDisconnected;

            NetworkManager.SceneManager.OnLoadEventCompleted += SceneLoadEventCompleted;

            foreach (NetworkClient client in NetworkManager.ConnectedClientsList)
            {
                // The host's own id is that of the client that owns this object's NetworkObject.
                if (client.OwnedObjects.Contains(GetComponent<NetworkObject>()))
                {
                    PlayerNetworkId = client.ClientId;
                }
            }
        }

        if (IsJoiningClient)
        {
            NetworkManager.OnClientConnectedCallback -= AnotherClientConnected;
            NetworkManager.OnClientDisconnectCallback -= AnotherClientDisconnected;

            NetworkManager.SceneManager.OnLoadEventCompleted -= SceneLoadEventCompleted;
        }
    }

    private void AnotherClientConnected(ulong connectedClientsNetworkId)
    {
        // Only the host counts connections, and it skips its own.
        if (!IsOnline || !IsHostClient || connectedClientsNetworkId == PlayerNetworkId)
        {
            return;
        }

        connectedClients++;

        // Sends one RPC per client that does not own this object. With two players this is just
        // the joiner: with id 1 it sends 1, the host ignores the RPC and the joiner stores 1.
        foreach (NetworkClient client in NetworkManager.ConnectedClientsList)
        {
            if (!client.OwnedObjects.Contains(GetComponent<NetworkObject>()))
            {
                ShareNetworkIdNonHostClientRpc(client.ClientId);
            }
        }
    }

    private void AnotherClientDisconnected(ulong disconnectedClientsNetworkId)
    {
        // The count is clamped at zero instead of going negative. It also resets to zero when this
        // instance is not an online host.
        if (!IsOnline || !IsHostClient || connectedClients <= 0)
        {
            connectedClients = 0;
        }
        else
        {
            connectedClients--;
        }
    }

    private void Disconnect()
    {
        if (!IsOnline || isDisconnecting)
        {
            return;
        }

        isDisconnecting = true;

        if (IsHostClient)
        {
            // The RPC is sent while the network is still running. NetworkShutdown further down
            // stops it.
            DisconnectNonHostClientRpc();

            hostClientDriver.Disconnect(hostClientConnection);
            hostClientConnection.Disconnect(hostClientDriver);
            hostClientConnection = new NetworkConnection();
        }
        else if (IsJoiningClient)
        {
            joiningClientDriver.Disconnect(joiningClientConnection);
            joiningClientConnection.Disconnect(joiningClientDriver);
            joiningClientConnection = new NetworkConnection();
        }

        // Stops the lobby heartbeat, along with any other coroutine on this object.
        StopAllCoroutines();

        IsOnline = false;

        if (gameLobby)
        {
            gameLobby.DisconnectFromLobby();
        }

        // Leaving stops the host or client, so a later host or join starts afresh.
        NetworkShutdown();

        // Roles and ids go back to their defaults, so PlayerNetworkId is 100000 again.
        IsHostClient = false;
        IsJoiningClient = false;
        PlayerIndex = 0;
        PlayerNetworkId = DefaultPlayerNetworkId;

        isDisconnecting = false;
    }

    [ClientRpc] //Host -> Non-Host.
    private void DisconnectNonHostClientRpc()
    {
        // A ClientRpc also runs on the host, which is leaving through Disconnect already.
        if (IsHostClient)
        {
            return;
        }

        DisconnectClient();
    }

    [ClientRpc] //Host -> Non-Host.
    private void ShareNetworkIdNonHostClientRpc(ulong clientNetworkId)
    {
        // The id is ignored on the host, when offline, or when it equals the unassigned default.
        if (!IsOnline || IsHostClient || clientNetworkId == DefaultPlayerNetworkId)
        {
            return;
        }

        PlayerNetworkId = clientNetworkId;

        // Tells the lobby the id is now known, then updates this player's lobby data under
        // PlayerId.
        gameLobby.JoiningClientNetworkIDSet();
        gameLobby.UpdatePlayerLobbyData(PlayerId);
    }

    private void NetworkShutdown()
    {
        if (NetworkManager)
        {
            NetworkManager.Shutdown();
        }
    }

    /// <summary>
    /// Closes any live connection on each driver and then disposes both drivers. It runs before a
    /// new driver is created and during OnDestroy.
    /// </summary>
    private void DisposeNetworkDriverData()
    {
        if (hostClientConnection.IsCreated)
        {
            hostClientConnection.Disconnect(hostClientDriver);
            hostClientConnection = new NetworkConnection();
        }

        hostClientDriver.Dispose();

        if (joiningClientConnection.IsCreated)
        {
            joiningClientConnection.Disconnect(joiningClientDriver);
            joiningClientConnection = new NetworkConnection();
        }

        joiningClientDriver.Dispose();
    }

    private void UpdateClient()
    {
        // Only the driver that matches the current role is updated.
        if (IsHostClient)
        {
            UpdateHostClient();
        }
        else if (IsJoiningClient)
        {
            UpdateJoiningClient();
        }
    }

    private void UpdateHostClient()
    {
        // Skips the update before binding has succeeded and after the driver has been disposed.
        if (!hostClientDriver.IsCreated || !hostClientDriver.Bound)
        {
            return;
        }

        // The update job is completed at once, so the driver's work finishes on the main thread in
        // this frame.
        hostClientDriver.ScheduleUpdate().Complete();
    }

    private void UpdateJoiningClient()
    {
        if (!joiningClientDriver.IsCreated || !joiningClientDriver.Bound)
        {
            return;
        }

        joiningClientDriver.ScheduleUpdate().Complete();
    }

    /// <summary>
    /// The loop never ends by itself. It stops only through StopAllCoroutines.
    /// </summary>
    private static IEnumerator HeartbeatLobbyCoroutine(string lobbyId, float waitTimeSeconds)
    {
        WaitForSecondsRealtime delay = new WaitForSecondsRealtime(waitTimeSeconds);

        while (true)
        {
            // The ping task is not awaited, so the loop waits only for the delay and not for the
            // ping result.
            LobbyService.Instance.SendHeartbeatPingAsync(lobbyId); //Telling the lobby service to keep this lobby alive and prevent it from being de-registered as an active lobby.

            yield return delay;
        }
    }

    private bool LoadScene(string sceneName, LoadSceneMode loadMode)
    {
        // When offline, the load starts through Unity's SceneManager and the method always returns
        // true.
        if (!IsOnline)
        {
            if (loadMode == LoadSceneMode.Additive)
            {
                // Queues the current active scene to be unloaded once sceneName has finished
                // loading.
                scenesToUnload.Add(new KeyValuePair<Scene, string>(SceneManager.GetActiveScene(), sceneName));
            }

            SceneManager.LoadSceneAsync(sceneName, loadMode);

            return true;
        }

        // Joining clients cannot start networked loads, so the host alone changes scenes online.
        if (IsJoiningClient || NetworkManager == null)
        {
            return false;
        }

        if (loadMode == LoadSceneMode.Additive)
        {
            scenesToUnload.Add(new KeyValuePair<Scene, string>(SceneManager.GetActiveScene(), sceneName));
        }

        // Returns true only if Netcode reports that the load started.
        SceneEventProgressStatus sceneEvent = NetworkManager.SceneManager.LoadScene(sceneName, loadMode);

        if (sceneEvent == SceneEventProgressStatus.Started)
        {
            return true;
        }

        return false;
    }

    [ServerRpc(RequireOwnership = false)] //Client -> Host.
    private void LoadSceneServerRpc(string nameOfSceneToLoad, int loadSceneModeIndex, bool disconnectBeforeLoading)
    {
        // The RPC does anything only on an online host.
        if (!IsOnline || !IsHostClient)
        {
            return;
        }

        // Only the two configured scene names are accepted from a client.
        if (string.IsNullOrEmpty(nameOfSceneToLoad) || (nameOfSceneToLoad != mainMenuScene && nameOfSceneToLoad != gameplayScene))
        {
            return;
        }

        // After this disconnect IsOnline is false, so the load below uses the offline branch.
        if (disconnectBeforeLoading)
        {
            DisconnectClient();
        }

        LoadSceneMode loadMode = LoadSceneMode.Single;

        // An enum's hash equals its underlying value, so only Additive's value selects Additive.
        // Any other int falls back to Single.
        if (loadSceneModeIndex == LoadSceneMode.Additive.GetHashCode())
        {
            loadMode = LoadSceneMode.Additive;
        }

        LoadScene(nameOfSceneToLoad, loadMode);
    }

    private void UnloadScene(Scene sceneToUnload)
    {
        // Never unloads the last loaded scene.
        if (SceneManager.loadedSceneCount == 1)
        {
            return;
        }

        if (!IsOnline)
        {

            SceneManager.UnloadSceneAsync(sceneToUnload);
            return;
        }

        // Joining clients never unload. Online, the host unloads through Netcode so the unload
        // reaches the clients.
        if (IsJoiningClient || NetworkManager == null)
        {
            return;
        }

        NetworkManager.SceneManager.UnloadScene(sceneToUnload);
    }

    private void SceneLoadEventCompleted(string loadedScenesName)
    {
        if (scenesToUnload.Count == 0)
        {
            return;
        }

        // For example, with "Menu" active, an additive load of "Game" stores (Menu, "Game"). When
        // "Game" completes, Menu is unloaded.
        foreach (KeyValuePair<Scene, string> scene in scenesToUnload)
        {
            if (scene.Value == loadedScenesName)
            {
                UnloadScene(scene.Key);
            }
        }
    }

    /// <summary>
    /// Unity's sceneLoaded handler is subscribed only by PlayLocalMatch, and it acts only while
    /// offline.
    /// </summary>
    private void SceneLoadEventCompleted(Scene loadedScene, LoadSceneMode loadSceneMode)
    {
        if (IsOnline)
        {
            return;
        }

        // Re-runs Awake to find the new scene's objects before unloading queued scenes.
        Awake();
        Start();

        SceneLoadEventCompleted(loadedScene.name);
    }

    /// <summary>
    /// Netcode's load-completed handler is subscribed on the host only. The lists of completed and
    /// timed-out clients are not used.
    /// </summary>
    private void SceneLoadEventCompleted(string loadedScenesName, LoadSceneMode loadSceneMode, List<ulong> clientsCompleted, List<ulong> clientsTimedOut)
    {
        Awake();
        Start();

        SceneLoadEventCompleted(loadedScenesName);
    }
}
