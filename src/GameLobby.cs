using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/*
    Contains lobby functionality that the host and all participants of a lobby can use after initial matchmaking
    using the MatchmakingSystem script has completed. This includes polling the UnityServices lobby system for
    lobby information, all the netcode RPCs, player connection and player disconnection handling, and reacting
    to lobby events. 
*/
public class GameLobby : NetworkBehaviour
{
    // enum to store available character conversion codes
    // returned by ConvertCharToInt() if needed
    // cuz that sounds smart trust me its smart
    public enum CharConversionCodes
    {
        /// <summary>
        /// The codes are negative, so they can never be confused with a digit value from 0 to 9.
        /// </summary>
        InvalidCharacter = -1,
        DecimalPoint = -2,
        Count = 2,
    }

    // lobby polling
    private const float maximumLobbyPollTime = 1f;                       // How often the lobby is updated from UnityServices
    private float timeSinceLastPoll = 0f;
    private Coroutine pollLobbyCoroutine = null;

    // General Details Stored About the Lobby and Connected Players
    public bool HostingInProgress { get; private set; } = false;
    public bool JoiningInProgress { get; private set; } = false;
    public Lobby ConnectedLobby { get ; private set; } = null;
    public Dictionary<ulong, int> ConnectedPlayers = new Dictionary<ulong, int>();    // Connected clients networkIds and index in lobby
    public delegate void DisconnectEvent();                                           // Invoked when disconnecting before destroying GameLobby
    public DisconnectEvent DisconnectFromLobby { get; set; } = null;
    public string PlayerNameKey { get; private set; } = "Player Name";
    public string PlayersNetworkIdKey { get; private set; } = "Player Network ID";
    public string MarkedForDeletionKey { get; private set; } = "Marked for Deletion";
    public bool IsReady { get; private set; } = false;
    
    // When the main scene has loaded, instruct it to read the lobby and spawn players as necessary
    private bool loadingNextScene = false;
    private bool isDisconnecting = false;
    private bool isDestroyed = false;

    // Matchmaking and Scenes Script References
    private MatchmakingSystem matchmakingSystem = null;
    private LobbyMenu lobbyMenu = null;
    private ErrorMessage errorMessage = null;

    // Singelton and Destruction
    public static GameLobby Singleton { get; private set; }

    // Destructor
    public override void OnDestroy()
    {
        // This is set before DisconnectFromLobby runs, so Disconnect skips loading the Main Menu
        // scene while this object is being destroyed.
        isDestroyed = true;

        base.OnDestroy();

        if (DisconnectFromLobby != null)
        {
            DisconnectFromLobby();
        }

        StopAllCoroutines();
        pollLobbyCoroutine = null;
    }


    /// <summary>
    /// Database & Matchmaking
    /// </summary>


    // Called when lobby is created on UnityServices and creates a local NetworkManager Server
    public async Task<Lobby> HostGame(string lobbyName, string lobbyPassword)
    {
        if (!HostingInProgress)     // Prevent thread race conditions on the same host from creating multiple lobbies
        {
            HostingInProgress = true;
            ConnectedLobby = await matchmakingSystem.HostGame(lobbyName, lobbyPassword);
            HostingInProgress = false;
        }

        // If the host was successful, update lobby data to contain our display name
        if (ConnectedLobby != null)
        {
            //  Only for the host, initialise network variables and join our lobby in the ConnectedPlayers connections database
            InitialiseNetworkVariables();

            // Add player details to lobby
            await UpdatePlayerLobbyData(matchmakingSystem.PlayerId);

            if (!ConnectedPlayers.ContainsKey(matchmakingSystem.PlayerNetworkId))
            {
                // This assumes the local player is the last entry in the lobby's player list. A
                // host alone in its lobby gets index 0.
                int playerIndex = ConnectedLobby.Players.Count - 1;
                ConnectedPlayers.Add(matchmakingSystem.PlayerNetworkId, playerIndex);
            }
            
            // Let the LobbyMenu create visual lobby data
           lobbyMenu.RefreshLobbyDetails();
        }

        return ConnectedLobby;
    }

    // Called when a client hooks up to a join code to a host, and they are connected via a local NetworkManager Client
    public async Task<Lobby> JoinGame(string lobbyId, string lobbyPassword)
    {
        if (JoiningInProgress)     // Prevent thread race conditions on the same client from creating multiple lobbies
        {
            return null;
        }

        JoiningInProgress = true;
        ConnectedLobby = await matchmakingSystem.JoinGame(lobbyId, lobbyPassword);
        JoiningInProgress = false;

        if (ConnectedLobby == null)
        {
            return null;
        }

        // If the join was successful, get our network id and player index, and add to it to the ConnectedPlayers database
        InitialiseNetworkVariables();
        
        // Add player details to lobby
        await UpdatePlayerLobbyData(matchmakingSystem.PlayerId);

        // Let the LobbyMenu create visual lobby data
        lobbyMenu.RefreshLobbyDetails();

        return ConnectedLobby;
    }

    public async Task<bool> UpdatePlayerLobbyData(string playerName)
    {
        // playerName must not be null, since Trim is called before the emptiness check. Only
        // spaces are trimmed, not other whitespace.
        if (ConnectedLobby == null || string.IsNullOrEmpty(playerName.Trim(' ')))
        {
            return false;
        }
        
        // Update our player name in the lobby
        UpdatePlayerOptions updatedPlayerOptions = new UpdatePlayerOptions()
        {
            Data = new Dictionary<string, PlayerDataObject>()
            {
                {PlayerNameKey, new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, playerName)},
                {PlayersNetworkIdKey, new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, matchmakingSystem.PlayerNetworkId.ToString())}
            }
        };
        // The lobby returned by the service replaces the local copy, so later reads see the
        // updated player data.
        ConnectedLobby = await LobbyService.Instance.UpdatePlayerAsync(ConnectedLobby.Id, matchmakingSystem.PlayerId, updatedPlayerOptions);

        return true;
    }

    public void Disconnect()
    {
        if (isDisconnecting)
        {
            return;
        }

        // This guards against re-entry. DisconnectFromLobby points back to Disconnect, and the
        // host also receives its own DisconnectFromLobbyClientRpc, so a nested call must return
        // early.
        isDisconnecting = true;

        if (ConnectedLobby != null)
        {
            // Destroy the lobby posted to UnityServices if host, or just leave it if a client
            if (ConnectedLobby.HostId == matchmakingSystem.PlayerId)
            {
                // Mark the lobby to be deleted, so all connected clients can be notified via lobby polling
                LobbyService.Instance.UpdateLobbyAsync(ConnectedLobby.Id, new UpdateLobbyOptions()
                {
                    Data = new Dictionary<string, DataObject>()
                    {
                        {MarkedForDeletionKey, new DataObject(DataObject.VisibilityOptions.Public, true.ToString())}
                    }
                });

                // Iterate through all the lobby participants and tell clients to disconnect, then disconnect client,
                // then remove player from lobby if they were in a server
                for (int i = 0; i >= 0 && i < ConnectedLobby.Players.Count; i++)
                {
                    // Failsafe for host disconnect when there's still clients in the lobby
                    if (!NetworkManager)
                    {
                        break;
                    }

                    // Don't try to kick players who don't have a network Id and isn't already stored in the database
                    if (ConnectedLobby.Players[i].Data == null ||
                        !ConnectedLobby.Players[i].Data.ContainsKey(PlayersNetworkIdKey) ||
                        string.IsNullOrEmpty(ConnectedLobby.Players[i].Data[PlayersNetworkIdKey].Value) ||
                        ConnectedLobby.Players[i].Data[PlayersNetworkIdKey].Value == 0UL.ToString())
                    {
                        continue;
                    }

                    // Convert string to ulong
                    int networkId = 0;
                    // The ID is rebuilt digit by digit, so "42" gives 4, then 4*10+2 = 42. Any
                    // non-digit character resets networkId to 0 and stops the scan.
                    for (int j = 0; j < ConnectedLobby.Players[i].Data[PlayersNetworkIdKey].Value.Length; j++)
                    {
                        if (!char.IsDigit(ConnectedLobby.Players[i].Data[PlayersNetworkIdKey].Value[j]))
                        {
                            networkId = 0;
                            break;
                        }
                        else if (j == 0)
                        {
                            networkId += ConvertCharToInt(ConnectedLobby.Players[i].Data[PlayersNetworkIdKey].Value[j]);
                        }
                        else
                        {
                            networkId = networkId * 10 + ConvertCharToInt(ConnectedLobby.Players[i].Data[PlayersNetworkIdKey].Value[j]);
                        }
                    }

                    int previousPlayersInLobby = ConnectedLobby.Players.Count;

                    if (networkId != -1)
                    {
                        // If the disconnect failed, then destroy the NetworkManger to forcefully disconnect the client
                        LobbyService.Instance.RemovePlayerAsync(ConnectedLobby.Id, ConnectedLobby.Players[i].Id);
                        DisconnectFromLobbyClientRpc((ulong)networkId);
                        DisconnectByNetworkManagerServerRpc((ulong)networkId);

                        // Move back a step, since the list shrinks
                        if (ConnectedLobby.Players.Count < previousPlayersInLobby)
                        {
                            i--;
                        }
                    }
                }

                // Finally, destroy the lobby we created on UnityServices
                LobbyService.Instance.DeleteLobbyAsync(ConnectedLobby.Id);
            }
            else if (MatchmakingSystem.IsJoiningClient)
            {
                LobbyService.Instance.RemovePlayerAsync(ConnectedLobby.Id, matchmakingSystem.PlayerId);
            }

            // Finally reset local variables
            ConnectedLobby = null;
            // The lookup is cleared with the lobby, so indices from an old lobby never carry over
            // to a new one.
            ConnectedPlayers.Clear();
        }

        // Remove all local variables and NetworkManager/Server/Client
        if (MatchmakingSystem.IsJoiningClient && NetworkManager)
        {
            // A joining client asks the server to drop it. The sender check on the server accepts
            // this because the ID is the sender's own.
            DisconnectByNetworkManagerServerRpc(matchmakingSystem.PlayerNetworkId);
        }
        
        // Any pending poll is stopped so it cannot refresh a lobby that has just been left.
        StopAllCoroutines();
        pollLobbyCoroutine = null;

        timeSinceLastPoll = 0f;

        HostingInProgress = false;
        JoiningInProgress = false;
        
        // Destroy the NetworkManger to fully disconnect the server/client
        if (matchmakingSystem)
        {
            matchmakingSystem.DisconnectClient();
        }

        // This is cleared only after all teardown, so any Disconnect triggered during teardown is
        // ignored.
        isDisconnecting = false;

        // The scene load is skipped when called from OnDestroy, and also when the Main Menu is
        // already active, so it is never reloaded onto itself.
        if (!isDestroyed && SceneManager.GetActiveScene().name != "Main Menu")
        {
            SceneManager.LoadScene("Main Menu", LoadSceneMode.Single);
        }
    }

    // Called by the Local Client to assign all connected participants connected database for lookup/safe networkIds
    public void JoiningClientNetworkIDSet()
    {
        for (int i = 0; i < ConnectedLobby.Players.Count; i++)
        {
            if (ConnectedLobby.Players[i].Data == null ||
                !ConnectedLobby.Players[i].Data.ContainsKey(PlayersNetworkIdKey))
            {
                continue;
            }

            // Add to lookup DB
            ulong networkId = (ulong)ConvertStringToInt(ConnectedLobby.Players[i].Data[PlayersNetworkIdKey].Value);
            if (networkId == MatchmakingSystem.DefaultPlayerNetworkId)
            {
                // Skip clients with no set network ID yet
                continue;
            }
            else if (!ConnectedPlayers.ContainsKey(networkId))
            {
                ConnectedPlayers.Add(networkId, i);
            }
        }

        // Tell everyone we're in the lobby
        if (!ConnectedPlayers.ContainsKey(matchmakingSystem.PlayerNetworkId))
        {
            int playerIndex = ConnectedLobby.Players.Count - 1;
            ConnectedPlayers.Add(matchmakingSystem.PlayerNetworkId, playerIndex);
        }
    }

    // Called when both the host and clients have joined the lobby, and decide to
    // ready up, which changes the count in LobbyMenu.cs
    public void ReadyUp()
    {
        if (!matchmakingSystem || ConnectedLobby == null)
        {
            return;
        }

        // Each call flips the state, so the same action readies and unreadies.
        IsReady = !IsReady;

        // The host can broadcast to all clients directly. A joining client goes through the
        // server, which rebroadcasts with ReadyUpClientRpc.
        if (MatchmakingSystem.IsHostClient)
        {
            ReadyUpClientRpc(matchmakingSystem.PlayerIndex, IsReady);
        }
        else if (MatchmakingSystem.IsJoiningClient)
        {
            ReadyUpServerRpc(matchmakingSystem.PlayerIndex, IsReady);
        }
    }


    /// <summary>
    /// Monobehavior Callbacks
    /// </summary>


    void Awake()
    {
        // Any later copy is destroyed, so only one GameLobby survives scene changes.
        if (Singleton && Singleton != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Singleton = this;
            FindComponents();   // In force cases where Awake() gets called

            // Connect delegates
            DisconnectFromLobby = Disconnect;
            // CompletedLoadingScene runs Awake again, so the handler is taken off before it is added.
            SceneManager.sceneLoaded -= CompletedLoadingScene;
            SceneManager.sceneLoaded += CompletedLoadingScene;

            // Don't destroy GameLobby on new scenes
            DontDestroyOnLoad(gameObject);
        }
    }

    void Start()
    {
    }


    /// <summary>
    /// General & Initialisation
    /// </summary>


    private void FindComponents()
    {
        // Find Required Components
        if (!matchmakingSystem)
        {
            matchmakingSystem = MatchmakingSystem.Singleton ?? FindAnyObjectByType<MatchmakingSystem>();
        }

        if (!lobbyMenu)
        {
            // FindObjectsInactive.Include also finds the menu while its GameObject is disabled.
            lobbyMenu = FindAnyObjectByType<LobbyMenu>(FindObjectsInactive.Include);
        }

        if (!errorMessage)
        {
            errorMessage = ErrorMessage.Singleton ?? FindAnyObjectByType<ErrorMessage>();
        }
    }

    private void InitialiseNetworkVariables()
    {
        // Disconnect Client Event (taken off first, so hosting or joining again adds each handler once)
        if (matchmakingSystem)
        {
            matchmakingSystem.DisconnectClient -= ThisClientDisconnected;
            matchmakingSystem.DisconnectClient += ThisClientDisconnected;
        }

        // Bounce info from NetworkManager to prevent breakage when NetworkManager is destroyed
        if (NetworkManager)
        {
            // Handlers are removed before being added, so hosting or joining again never registers
            // them twice.
            NetworkManager.OnClientConnectedCallback -= AnotherClientConnected;
            NetworkManager.OnClientDisconnectCallback -= AnotherClientDisconnected;
            NetworkManager.SceneManager.OnLoadEventCompleted -= CompletedLoadingScene;
            NetworkManager.OnClientConnectedCallback += AnotherClientConnected;
            NetworkManager.OnClientDisconnectCallback += AnotherClientDisconnected;

            // Event call to instruct main scene to read lobby information and create player GameObjects
            NetworkManager.SceneManager.OnLoadEventCompleted += CompletedLoadingScene;
        }
    }

    // If ConnectedLobby is null, or there's a network manager that isn't a client, return false
    private bool IsLobbyActive()
    {
        if (ConnectedLobby == null)
        {
            return false;
        }
        else if (NetworkManager && !NetworkManager.IsClient)
        {
            return false;
        }

        return true;
    }

    // If coroutines are allowed to run, run this function to check for lobby data changes from the
    // UnityServices LobbyService
    private IEnumerator PollConnectedLobby()
    {
        if (!IsLobbyActive())
        {
            if (pollLobbyCoroutine != null)
            {
                StopCoroutine(pollLobbyCoroutine);
                pollLobbyCoroutine = null;
            }

            yield return null;
        }
        
        // Time.time is scaled game time, while the wait below uses real time. The loop checks once
        // a second and only exits after 3 game seconds. For example, starting at t=10, the refresh
        // happens at the first check after t=13.
        timeSinceLastPoll = Time.time;

        while (Time.time - 3f < timeSinceLastPoll)
        {
            yield return new WaitForSecondsRealtime(maximumLobbyPollTime);
        }

        // Refresh the lobby data once the wait has passed
        RefreshLobbyData();

        // Clearing the handle here lets AnotherClientConnected start a fresh poll rather than
        // stopping a finished one.
        if (pollLobbyCoroutine != null)
        {
            StopCoroutine(pollLobbyCoroutine);
            pollLobbyCoroutine = null;
        }

        yield return null;
    }

    // Iterate through the lobby and check for changes/failed matchmaking
    private async void RefreshLobbyData()
    {
        // The timer is reset before the await, so a poll measuring from this time waits from the
        // request, not from the reply.
        timeSinceLastPoll = Time.time;

        if (ConnectedLobby == null)
        {
            return;
        }

        // Refresh lobby data
        ConnectedLobby = await LobbyService.Instance.GetLobbyAsync(ConnectedLobby.Id);

        // Check to see if everyone has confirmed they're ready
        CheckEveryoneIsReady();

        // Tell the lobby menu to review our server events
        if (lobbyMenu)
        {
            lobbyMenu.RefreshLobbyDetails();    // Updates connected player list
        }
    }

    // Tell LobbyMenu to reset all ready state toggle buttons and our local IsReady bool
    private void ThisClientDisconnected()
    {
        ResetReadyState();
    }

    // If destroying the NetworkManager doesn't work, telling the server to destroy it will
    private void DisconnectByNetworkManagerServerRpc(ulong clientIdToDisconnect)
    {
        RequestDisconnectByNetworkManagerServerRpc(clientIdToDisconnect);
    }

    // Clients may only ask the server to disconnect themselves, the server may disconnect anyone
    [ServerRpc(RequireOwnership = false)]
    private void RequestDisconnectByNetworkManagerServerRpc(ulong clientIdToDisconnect, ServerRpcParams serverRpcParams = default)
    {
        ulong senderClientId = serverRpcParams.Receive.SenderClientId;
        // Only the server may disconnect any client. Any other sender may only ask to disconnect
        // its own ID, and other requests are dropped silently.
        if (senderClientId != NetworkManager.ServerClientId && senderClientId != clientIdToDisconnect)
        {
            return;
        }

        // Don't allow for host disconnections with null IDs
        if (NetworkManager.IsServer && clientIdToDisconnect != 0)
        {
            NetworkManager.DisconnectClient(clientIdToDisconnect);
        }
    }

    [ClientRpc]
    private void DisconnectFromLobbyClientRpc(ulong playerNetworkId)
    {
        // A ClientRpc runs on every client, including the host, so only the client whose ID
        // matches acts on it.
        if (MatchmakingSystem.IsOnline && playerNetworkId == matchmakingSystem.PlayerNetworkId)
        {
            DisconnectFromLobby();
        }
    }

    // Triggered by the matchmaking system whenever a client connects
    private void AnotherClientConnected(ulong connectedClientsNetworkId)
    {
        // The check `this == null` uses Unity's destroyed-object check. These handlers are
        // registered on NetworkManager and can still fire after this component is gone.
        if (connectedClientsNetworkId == matchmakingSystem.PlayerNetworkId ||
            matchmakingSystem.PlayerNetworkId == MatchmakingSystem.DefaultPlayerNetworkId || this == null)
        {
            // If nothing changed, or ourselves previously connected, no change is required
            return;
        }
        
        // Update the connectedPlayers dictionary
        if (!ConnectedPlayers.ContainsKey(connectedClientsNetworkId))
        {
            // A newly connected client takes the next free slot index. With one player listed, it
            // gets index 1.
            int playersNetworkIndex = ConnectedLobby.Players.Count;
            ConnectedPlayers.Add(connectedClientsNetworkId, playersNetworkIndex);     // Connected clients networkIds and index in lobby
        }


        // Update our local poll timer to minimum time to refresh lobby sooner than scheduled, so we can match
        // make rapidly
        if (pollLobbyCoroutine != null)
        {
            StopCoroutine(pollLobbyCoroutine);
            pollLobbyCoroutine = null;
        }
        pollLobbyCoroutine = StartCoroutine(PollConnectedLobby());

        // Ready up, if a player just joined
        ReadyUpClientRpc(matchmakingSystem.PlayerIndex, IsReady);
    }

    // Triggered by the matchmaking system whenever a client disconnects
    private void AnotherClientDisconnected(ulong disconnectedClientsNetworkId)
    {
        if (ConnectedLobby == null)
        {
            return;
        }

        // Close the game if the other player has disconnected, or if the host disconnected
        // from the Main Menu (since the game won't start anywa)
        if (ConnectedPlayers.ContainsKey(disconnectedClientsNetworkId))
        {
            ConnectedPlayers.Remove(disconnectedClientsNetworkId);  // Remove connected client from network ID/lobby index DB
        }

        // Removing the player while the foreach is still walking ConnectedLobby.Players is only
        // allowed because the loop always ends at the break below. Moving on to the next element
        // after changing the list would throw.
        foreach (Unity.Services.Lobbies.Models.Player player in ConnectedLobby.Players)
        {
            // Make sure this disconnected client previously connected to the lobby
            if (player.Data == null || !player.Data.ContainsKey(PlayersNetworkIdKey) ||
                string.IsNullOrEmpty(player.Data[PlayersNetworkIdKey].Value) ||
                disconnectedClientsNetworkId.ToString() != player.Data[PlayersNetworkIdKey].Value)
            {
                continue;
            }

            // Remove from the lobby slots
            ConnectedLobby.Players.Remove(player);

            // If the Matchmaking Scene, just disconnect and destroy the host
            if (SceneManager.GetActiveScene().name != "Main Menu")
            {
                errorMessage.SetMessage("Your opponent has disconnected, leaving the match...");
                DisconnectFromLobby();
            }
            else if (SceneManager.GetActiveScene().name == "Main Menu" && player.Id == ConnectedLobby.HostId)
            {
                errorMessage.SetMessage("The host has disconnected, leaving the lobby...");
                DisconnectFromLobby();
            }

            break;
        }
    }

    /// <summary>
    /// RequireOwnership = false lets any client call this, not just the owner of this object.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void ReadyUpServerRpc(int playerIndex, bool readyState)
    {
        ReadyUpClientRpc(playerIndex, readyState);
    }

    [ClientRpc]
    private void ReadyUpClientRpc(int playerIndex, bool readyState)
    {
        if (lobbyMenu)
        {
            lobbyMenu.ReadyStateChanged(playerIndex, readyState);

            // If we're the host, check to see if everyone is ready
            if (MatchmakingSystem.IsHostClient)
            {
                // The host rechecks after every ready change, so the last player to ready up
                // starts the match.
                CheckEveryoneIsReady();
            }
        }
    }

    private void ResetReadyState()
    {
        IsReady = false;
    }

    private void CheckEveryoneIsReady()
    {
        // Only the host decides when the match starts, and only once per scene load.
        if (loadingNextScene || !MatchmakingSystem.IsHostClient || !lobbyMenu)
        {
            return;
        }

        // If we don't have enough players, break out
        if (ConnectedLobby.Players.Count < matchmakingSystem.MinimumGamePlayers)
        {
            return;
        }

        // Check to see if all the ready buttons are toggled on
        bool allReady = true;
        // Every toggle in the lobby menu must be on. One toggle that is off is enough to stop the
        // check.
        foreach (Toggle readyStateToggle in lobbyMenu.ReadyStateToggleButtons)
        {
            if (!readyStateToggle.isOn)
            {
                allReady = false;
                break;
            }
        }

        // If all ready, move two both players to the match scene and disconnect from the lobby
        if (!loadingNextScene & allReady)
        {
            // loadingNextScene takes the result of PlayOnlineMatch, so a start that returns false
            // lets a later ready check try again.
            loadingNextScene = matchmakingSystem.PlayOnlineMatch();
        }
    }
    
    // Triggered when network manager has switch scenes
    private void CompletedLoadingScene(Scene loadedScene, LoadSceneMode loadSceneMode)
    {
        // This handler only acts when offline. Networked scene loads arrive through the
        // NetworkManager overload below.
        if (MatchmakingSystem.IsOnline)
        {
            return;
        }

        // Calling Awake again refinds references that were lost with the old scene. Since
        // Singleton is already this, it goes down the re-initialise branch.
        Awake();    // Assign MatchmakingSystem.Singleton
        Start();    // Lobby load logic
        loadingNextScene = false;
    }

    private void CompletedLoadingScene(string sceneName, LoadSceneMode loadSceneMode, List<ulong> clientsCompleted, List<ulong> clientsTimedOut)
    {
        // Ready state is cleared after each networked scene load, so players must ready up again.
        Awake();    // Reinitialise null branches
        Start();    // Lobby load logic
        ResetReadyState();

        loadingNextScene = false;
    }


    /// <summary>
    /// String/Int/Float Conversion (prevent external DLL imports)
    /// </summary>


    public float ConvertStringToFloat(string stringToConvert)
    {
        // Will I pay a price for this? Yes. Do I want to use one of the worst C# functions in real code? No.

        // Basic logic check without converting a string/char to count
        bool hasFraction = stringToConvert.Contains('.');
        // Only the first two parts are read, so "1.2.3" converts as 1.2.
        string[] stringParts = stringToConvert.Split('.');

        // The whole part is read by ConvertStringToInt, so a non-digit before the point gives -1
        // before any fraction is added.
        int wholeNumber = ConvertStringToInt(stringParts[0]);
        float numberToReturn = wholeNumber;

        if (hasFraction)
        {
            for (int i = 0; i < stringParts[1].Length; i++)
            {
                // Failed to convert to a digit number
                if (!char.IsDigit(stringParts[1][i]))
                {
                    // A non-digit anywhere in the fraction makes the whole result -1, even when
                    // the whole part was valid.
                    return -1;
                }

                // Each fractional digit is added as repeated powers of ten. For "2.35", three
                // additions of 0.1 and five of 0.01 give about 2.35, up to float rounding.
                int wholePartOfConversion = ConvertCharToInt(stringParts[1][i]);
                float fractionalPowerTen = Mathf.Pow(0.1f, i + 1);

                // REPEAT X AMOUNT -> add/subtract/multiply/divide PowerTen to number to convert
                for (int step = 0; step < wholePartOfConversion; step++)
                {
                    numberToReturn += fractionalPowerTen;
                }
            }
            
        }

        return numberToReturn;
    }

    /// <summary>
    /// An empty string returns 0. Any non-digit, including a leading '-', returns -1. Values above
    /// int.MaxValue wrap without an error.
    /// </summary>
    public int ConvertStringToInt(string stringToConvert)
    {
        // Will I pay a price for this? Yes. Do I want to use one of the worst C# functions in real code? No.

        int convertedInt = 0;

        // Safely convert a string to an integer without using an external DLL to handle it
        // Since we covert to the exact existing string since Index = 0 (*0), otherwise increment by 10 per new index
        for (int i = 0; i < stringToConvert.Length; i++)
        {
            // Failed to convert to a digit number
            if (!char.IsDigit(stringToConvert[i]))
            {
                return -1;
            }

            if (i == 0)
            {
                convertedInt += ConvertCharToInt(stringToConvert[i]);
            }
            else
            {
                // Each new digit shifts the total one decimal place, so "307" gives 3, then 30,
                // then 307.
                convertedInt = convertedInt * 10 + ConvertCharToInt(stringToConvert[i]);
            }
        }

        return convertedInt;
    }

    // Convert a character to a number using ASCII text IDs
    public int ConvertCharToInt(char character)
    {
        // Failed to convert to a digit number
        if (!char.IsDigit(character))
        {
            // Stop us from trying to compare further numbers, we're not reading a non-comparable decimal point
            if (character == '.')
            {
                // A '.' is reported separately from other non-digits, so callers can tell a
                // decimal point apart from an invalid character.
                return (int)CharConversionCodes.DecimalPoint;
            }

            return (int)CharConversionCodes.InvalidCharacter;
        }

        else if (character == '0')
        {
            return 0;
        }
        else if (character == '1')
        {
            return 1;
        }
        else if (character == '2')
        {
            return 2;
        }
        else if (character == '3')
        {
            return 3;
        }
        else if (character == '4')
        {
            return 4;
        }
        else if (character == '5')
        {
            return 5;
        }
        else if (character == '6')
        {
            return 6;
        }
        else if (character == '7')
        {
            return 7;
        }
        else if (character == '8')
        {
            return 8;
        }
        return 9;
    }
}
