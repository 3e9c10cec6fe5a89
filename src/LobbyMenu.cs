/*
 * Drives the online lobby screen. The player types a lobby name and then either searches for
 * lobbies through MatchmakingSystem, or moves to a host panel to set a password and create a lobby
 * through GameLobby. Once the player has joined or hosted, the screen shows the connected lobby's
 * players. Each flow first checks GameLobby.ConnectedLobby, and after each await it judges success
 * by whether ConnectedLobby is now non-null. selectedLobbysId is set by clicking a search result
 * and carries that choice into OnJoin. Disconnect handlers subscribed in Start reset the player
 * slots on screen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using Unity.Collections;
using Unity.Netcode;
using Unity.Services.Lobbies.Models;

public class LobbyMenu : Menu {

    /// <summary>
    /// Shared by create and search, which both read this name trimmed of spaces; a successful join
    /// or host clears it.
    /// </summary>
    [SerializeField]
    [Tooltip("The input field component that's used for entering a lobby's name.")]
    private TMP_InputField lobbyTextInputField = null;

    [SerializeField]
    [Tooltip("The parent game-object that contains all the host settings related game-objects.")]
    private GameObject hostSettingsArea = null;
    [SerializeField]
    [Tooltip("The game-object that contains all the settings for hosting a new lobby.")]
    private GameObject hostSettings = null;
    [SerializeField]
    [Tooltip("The game-object that displays a message on-screen while a lobby is in the process of being created.")]
    private GameObject hostingLobbyMessage = null;

    /// <summary>
    /// Holds the validated name copied in by OnCreateLobby; OnHost reads this text back as the name
    /// passed to HostGame.
    /// </summary>
    [SerializeField]
    [Tooltip("The text component that displays a lobby's intended name when hosting.")]
    private TextMeshProUGUI lobbyNameSetting = null;
    [SerializeField]
    [Tooltip("The input field component that's used for entering a lobby's password when hosting a lobby.")]
    private TMP_InputField hostPasswordInputField = null;
    [SerializeField]
    [Tooltip("The button that verifies a new lobby should be created.")]
    private Button confirmCreateLobbyButton = null;

    /// <summary>
    /// Upper bound on a trimmed lobby name, for both create and search: a 21-character name is
    /// rejected and a 20-character one passes.
    /// </summary>
    private const int maximumTextLength = 20;
    /// <summary>
    /// Passwords are optional, but a non-empty one shorter than 8 characters, such as "abc123", is
    /// rejected both when hosting and when joining.
    /// </summary>
    private const int minimumPasswordLength = 8;
    /// <summary>
    /// Seconds that CreateLobbyCooldown waits before re-enabling the confirm button.
    /// </summary>
    private const int createNewLobbyCooldown = 3;

    /// <summary>
    /// The running cooldown, kept so StartCreateLobbyCooldown can stop it before starting a new
    /// one.
    /// </summary>
    private Coroutine createLobbyCooldownCoroutine = null;

    [SerializeField]
    [Tooltip("The base game-object that contains the elements for searching for and creating a lobby.")]
    private GameObject searchBarArea = null;
    [SerializeField]
    [Tooltip("The base game-object that contains the details about the lobbies that have been searched for.")]
    private GameObject lobbySearchResultsArea = null;
    [SerializeField]
    [Tooltip("The game-object that displays a message on-screen while the client is searching for a lobby.")]
    private GameObject searchingMessage = null;
    /// <summary>
    /// One UI slot per shown result. Its length caps how many results ShowLobbies displays, and the
    /// name, icon, count and id arrays below use the same slot index.
    /// </summary>
    [SerializeField]
    [Tooltip("The game-objects that display details about individual lobby search results.")]
    private GameObject[] lobbySearchResults = null;

    /// <summary>
    /// Empty means no lobby is chosen. OnSelectLobby fills it from a result's id text, and it is
    /// cleared when results are reshown, a lobby is joined or hosted, or the menu closes.
    /// </summary>
    private string selectedLobbysId = "";

    [SerializeField]
    [Tooltip("The text element that displays a message on-screen after searching for a lobby.")]
    private TextMeshProUGUI searchResultsMessage = null;
    [SerializeField]
    [Tooltip("The game-objects that display the names for each lobby in the lobby search results.")]
    private TextMeshProUGUI[] lobbySearchResultName = null;
    [SerializeField]
    [Tooltip("The game-objects that display the names for each lobby in the lobby search results.")]
    private Image[] lobbySearchResultLockedIcon = null;
    [SerializeField]
    [Tooltip("The game-objects that display the player count for each lobby in the lobby search results.")]
    private TextMeshProUGUI[] lobbySearchResultPlayerCount = null;
    [SerializeField]
    [Tooltip("The game-objects that display the codes for each lobby in the lobby search results.")]
    private TextMeshProUGUI[] lobbySearchResultId = null;
    [SerializeField]
    [Tooltip("The button that initiates a search for a lobby.")]
    private Button searchButton = null;
    [SerializeField]
    [Tooltip("The input field component that's used for entering a lobby's password when joining a lobby.")]
    private TMP_InputField joinPasswordInputField = null;
    [SerializeField]
    [Tooltip("The button for joining a lobby.")]
    private GameObject joinButton = null;
    [SerializeField]
    [Tooltip("The game-object that displays a message on-screen while the client is in the process of joining a lobby.")]
    private GameObject joiningLobbyMessage = null;

    /// <summary>
    /// True while SearchForLobby is awaited; it blocks a second search and pauses the cooldown
    /// countdown.
    /// </summary>
    private bool isSearchingForALobby = false;
    /// <summary>
    /// Seconds left before another search is allowed. It is set to the maximum when a search starts
    /// and counted down in Update only after that search returns.
    /// </summary>
    private float searchCooldownTimer = 0.0f;
    private float maximumSearchCooldownTimer = 3.0f;

    /// <summary>
    /// Indexed by HasPassword converted to an int: slot 0 is for an open lobby and slot 1 for a
    /// protected one.
    /// </summary>
    [SerializeField]
    [Tooltip("Contains all the icons that show whether or not a lobby is password protected.")]
    private Sprite[] passwordProtectedIcons = null;

    [SerializeField]
    [Tooltip("The base game-object that contains all the current lobby's details.")]
    private GameObject lobbyDetails = null;

    [SerializeField]
    [Tooltip("The text component that displays the lobby's name.")]
    private TextMeshProUGUI connectedLobbyName = null;
    [SerializeField]
    [Tooltip("The text component that displays the lobby's password.")]
    private TextMeshProUGUI connectedLobbyPassword = null;
    /// <summary>
    /// Slot 0 is the host and slot 1 the other player, as RefreshLobbyDetails assigns them;
    /// playerNames, playerIcons and readyStateToggleButtons use the same slot index.
    /// </summary>
    [SerializeField]
    [Tooltip("The parent game-objects that contain all the details about a player in the lobby.")]
    private GameObject[] playerDetails = null;
    [SerializeField]
    [Tooltip("All text components that displays a player's name.")]
    private TextMeshProUGUI[] playerNames = null;
    [SerializeField]
    private Toggle[] readyStateToggleButtons = null;
    public Toggle[] ReadyStateToggleButtons {
        get { return readyStateToggleButtons; }
        private set { }
    }
    [SerializeField]
    [Tooltip("The icons that can represent the players in the lobby.")]
    private Image[] playerIcons = null;
    [SerializeField]
    [Tooltip("A list of icons that can represent a player.")]
    private Sprite[] selectablePlayerIcons = null;

    /// <summary>
    /// Found in Start, from the singleton when it is set and otherwise by searching the scene.
    /// </summary>
    private GameLobby gameLobby = null;
    private MatchmakingSystem matchmakingSystem = null;
    private ErrorMessage errorMessage = null;

    /// <summary>
    /// Reopening always brings back the search bar, whichever panel was shown last.
    /// </summary>
    public override void Open() {
        base.Open();

        searchBarArea.SetActive(true);
    }
    /// <summary>
    /// With the selection cleared, a reopened menu needs a fresh click on a result before OnJoin
    /// will proceed.
    /// </summary>
    public override void Close() {
        base.Close();

        selectedLobbysId = "";
    }

    /// <summary>
    /// First step of hosting. It validates the typed name, swaps the search bar for the host
    /// settings panel and copies the name into lobbyNameSetting; no lobby is created until
    /// OnConfirmHostingLobby. Each failure shows an error and hides the host settings area.
    /// </summary>
    public void OnCreateLobby() {
        if (gameLobby.ConnectedLobby != null) {
            errorMessage.SetMessage("You're already connected to a lobby, cannot create a new one.");
            hostSettingsArea.SetActive(false);
            return;
        }
        // Trim(' ') strips only space characters, so a name of "   " becomes empty and is rejected
        // below.
        string lobbyName = lobbyTextInputField.text.Trim(' ');
        if (string.IsNullOrEmpty(lobbyName)) {
            errorMessage.SetMessage("Cannot create a lobby without a name.");
            hostSettingsArea.SetActive(false);
            return;
        }
        if (!string.IsNullOrEmpty(lobbyName) && lobbyName.Length > maximumTextLength) {
            errorMessage.SetMessage($"The lobby name is too long. The maximum length is: {maximumTextLength} characters.");
            hostSettingsArea.SetActive(false);
            return;
        }

        searchBarArea.SetActive(false);

        hostSettingsArea.SetActive(true);
        hostSettings.SetActive(true);

        lobbyNameSetting.text = lobbyName;
    }
    /// <summary>
    /// Second step of hosting: it validates the password and hands it to OnHost. An empty field
    /// means the lobby has no password, but a field holding only spaces is rejected rather than
    /// treated as empty.
    /// </summary>
    public void OnConfirmHostingLobby() {
        if (gameLobby.ConnectedLobby != null) {
            errorMessage.SetMessage("You're already connected to a lobby, cannot create a new one.");
            return;
        }
        string lobbyPassword = hostPasswordInputField.text.Trim(' ');
        // The raw text is non-empty but trimming emptied it, so it held nothing but spaces.
        if (hostPasswordInputField.text != "" && string.IsNullOrEmpty(lobbyPassword)) {
            errorMessage.SetMessage("The password is invalid. Lowercase or uppercase letters, and digits are all valid.");
            return;
        }
        if (!string.IsNullOrEmpty(lobbyPassword) && lobbyPassword.Length < minimumPasswordLength) {
            errorMessage.SetMessage($"The password is too short. The minimum length is: {minimumPasswordLength} characters.");
            return;
        }

        OnHost(lobbyPassword);
    }
    /// <summary>
    /// Goes back from the host panel to the search bar and keeps the typed name.
    /// </summary>
    public void OnCancelHostingLobby() {
        hostSettingsArea.SetActive(false);

        searchBarArea.SetActive(true);
    }
    /// <summary>
    /// Disables the confirm button and restarts the timer. Two calls within three seconds therefore
    /// re-enable the button three seconds after the second call.
    /// </summary>
    public void StartCreateLobbyCooldown() {
        confirmCreateLobbyButton.interactable = false;

        if (createLobbyCooldownCoroutine != null) {
            StopCoroutine(createLobbyCooldownCoroutine);
            createLobbyCooldownCoroutine = null;
        }
        createLobbyCooldownCoroutine = StartCoroutine(CreateLobbyCooldown());
    }

    /// <summary>
    /// Returns at once while a search is running or the cooldown is active. Otherwise it validates
    /// the name as OnCreateLobby does, awaits SearchForLobby with that name and the CONTAINS
    /// option, and shows the results.
    /// </summary>
    public async void OnSearch() {
        if (isSearchingForALobby || searchCooldownTimer > 0.0f) {
            return;
        }
        if (gameLobby.ConnectedLobby != null) {
            errorMessage.SetMessage("Please leave the current lobby before searching for another.");
            return;
        }
        string lobbyName = lobbyTextInputField.text.Trim(' ');
        if (string.IsNullOrEmpty(lobbyName)) {
            errorMessage.SetMessage("Cannot search for a lobby without a name.");
            return;
        }
        if (!string.IsNullOrEmpty(lobbyName) && lobbyName.Length > maximumTextLength) {
            errorMessage.SetMessage($"The lobby name is too long. The maximum length is: {maximumTextLength} characters.");
            return;
        }

        isSearchingForALobby = true;

        // The button stays disabled during the search and for three seconds after it ends, because
        // SearchCooldown counts down only once isSearchingForALobby is false. At 60 frames per
        // second that is about 180 frames.
        searchCooldownTimer = maximumSearchCooldownTimer;
        searchButton.interactable = false;

        searchingMessage.SetActive(true);

        List<Lobby> foundLobbies = await matchmakingSystem.SearchForLobby(lobbyName, QueryFilter.OpOptions.CONTAINS);

        searchingMessage.SetActive(false);

        // Cleared before ShowLobbies so the cooldown in Update starts counting down from this
        // point.
        isSearchingForALobby = false;

        ShowLobbies(foundLobbies);
    }

    /// <summary>
    /// Joins the lobby picked in OnSelectLobby with the typed password, using the same password
    /// rules as hosting. Authentication is awaited before JoinGame. ConnectedLobby then decides the
    /// outcome: on success the lobby details replace the results, and otherwise the search bar and
    /// results come back so the player can pick again.
    /// </summary>
    public async void OnJoin() {
        if (gameLobby.ConnectedLobby != null) {
            errorMessage.SetMessage("Please leave the current lobby before joining a new one.");
            return;
        }

        selectedLobbysId = selectedLobbysId.Trim(' ');
        if (string.IsNullOrEmpty(selectedLobbysId)) {
            errorMessage.SetMessage("Please select a lobby to join.");
            return;
        }
        string lobbyPassword = joinPasswordInputField.text.Trim(' ');
        if (joinPasswordInputField.text != "" && string.IsNullOrEmpty(lobbyPassword)) {
            errorMessage.SetMessage("The password is invalid. Lowercase or uppercase letters, and digits are all valid.");
            return;
        }
        if (!string.IsNullOrEmpty(lobbyPassword) && lobbyPassword.Length < minimumPasswordLength) {
            errorMessage.SetMessage($"The password is too short. The minimum length is: {minimumPasswordLength} characters.");
            return;
        }

        // Both panels are hidden while the join is in progress, so no second search or join can
        // start from them.
        searchBarArea.SetActive(false);

        lobbySearchResultsArea.SetActive(false);
        joiningLobbyMessage.SetActive(true);

        await matchmakingSystem.Authenticate();

        await gameLobby.JoinGame(selectedLobbysId, lobbyPassword);

        joiningLobbyMessage.SetActive(false);

        if (gameLobby.ConnectedLobby != null) {
            lobbySearchResultsArea.SetActive(false);
            selectedLobbysId = "";

            lobbyDetails.SetActive(true);
            lobbyTextInputField.text = "";

            RefreshLobbyDetails();
        } else {
            searchBarArea.SetActive(true);
            lobbySearchResultsArea.SetActive(true);
        }
    }
    /// <summary>
    /// Receives the id text element of the clicked result. The password field and join button
    /// appear only now, since ShowLobbies hides them.
    /// </summary>
    public void OnSelectLobby(TextMeshProUGUI lobbyIdUIElement) {
        selectedLobbysId = lobbyIdUIElement.text.Trim(' ');
        joinPasswordInputField.gameObject.SetActive(true);
        joinButton.SetActive(true);
    }

    public void OnReady() {
        gameLobby.ReadyUp();
    }
    /// <summary>
    /// DisconnectFromLobby is invoked here and also has DisconnectCallback added to it in Start, so
    /// this call runs DisconnectCallback too, which hides the lobby details.
    /// </summary>
    public void OnLeave()
    {
        // Leave the Lobby.
        gameLobby.DisconnectFromLobby();

        // Put this player's Lobby details back to normal.
        ResetPlayerDetails(matchmakingSystem.PlayerIndex);

        // Open the lobby search bar.
        searchBarArea.SetActive(true);
    }

    /// <summary>
    /// Fills result slots in order from searchResults; results beyond the number of slots are not
    /// shown and unused slots are hidden. Any earlier selection is dropped, so the join controls
    /// stay hidden until a new result is clicked.
    /// </summary>
    public void ShowLobbies(List<Lobby> searchResults) {
        hostSettingsArea.SetActive(false);
        lobbyDetails.SetActive(false);
        lobbySearchResultsArea.SetActive(true);

        selectedLobbysId = "";
        joinPasswordInputField.gameObject.SetActive(false);
        joinButton.SetActive(false);

        for (int i = 0; i < lobbySearchResults.Length; i++) {
            // A null list, an empty list or fewer results than slots all hide the remaining slots.
            if (searchResults == null || searchResults.Count == 0 || i >= searchResults.Count) {
                lobbySearchResults[i].SetActive(false);
                continue;
            }
            searchResultsMessage.gameObject.SetActive(false);
            lobbySearchResults[i].SetActive(true);

            lobbySearchResultName[i].text = searchResults[i].Name;
            // False converts to 0 and true to 1, which picks the open or the locked icon.
            lobbySearchResultLockedIcon[i].sprite = passwordProtectedIcons[System.Convert.ToInt32(searchResults[i].HasPassword)];
            // Shown as current players over maximum, for example "3/4".
            lobbySearchResultPlayerCount[i].text = searchResults[i].Players.Count.ToString() + "/" + searchResults[i].MaxPlayers.ToString();
            lobbySearchResultId[i].text = searchResults[i].Id;
        }

        // Only a null or empty list shows this message; it is hidden as soon as one slot is
        // filled.
        if (searchResults == null || searchResults.Count == 0) {
            searchResultsMessage.gameObject.SetActive(true);
            searchResultsMessage.text = "No lobbies were found";
        }
    }

    /// <summary>
    /// Ignores slot indexes past the toggle array and slots without a toggle, which
    /// ResetPlayerDetails may pass in.
    /// </summary>
    public void ReadyStateChanged(int playerIndex, bool readyState)
    {
        if (playerIndex >= readyStateToggleButtons.Length || readyStateToggleButtons[playerIndex] == null)
        {
            return;
        }
        readyStateToggleButtons[playerIndex].isOn = readyState;
    }

    /// <summary>
    /// Rebuilds the player slots from ConnectedLobby.Players. Players whose Data lacks the name key
    /// or the network id key are skipped. The host goes to slot 0 and every other player to slot 1,
    /// and each icon is taken from selectablePlayerIcons at that slot index.
    /// </summary>
    public void RefreshLobbyDetails() {
        if (gameLobby.ConnectedLobby == null) { return; }

        connectedLobbyName.text = "Name: " + gameLobby.ConnectedLobby.Name;
        List<Unity.Services.Lobbies.Models.Player> lobbyPlayers = gameLobby.ConnectedLobby.Players;
        foreach (Unity.Services.Lobbies.Models.Player player in lobbyPlayers) {
            if (player.Data == null || !player.Data.ContainsKey(gameLobby.PlayerNameKey) || !player.Data.ContainsKey(gameLobby.PlayersNetworkIdKey)) {
                continue;
            }
            int playerIndex = 0;
            // Host is always the the first index.
            if (player.Id != gameLobby.ConnectedLobby.HostId) {
                playerIndex = 1;
            }
            // Ignore empty UI elements for player count that exceed the max player count of the lobby.
            if (playerDetails[playerIndex] == null) {
                continue;
            }
            playerDetails[playerIndex].SetActive(true);

            playerNames[playerIndex].text = player.Data[gameLobby.PlayerNameKey].Value;

            playerIcons[playerIndex].sprite = selectablePlayerIcons[playerIndex];
        }
    }

    protected override void Start()
    {
        base.Start();

        gameLobby = GameLobby.Singleton ?? FindAnyObjectByType<GameLobby>();
        matchmakingSystem = MatchmakingSystem.Singleton ?? FindAnyObjectByType<MatchmakingSystem>();
        errorMessage = ErrorMessage.Singleton ?? FindAnyObjectByType<ErrorMessage>();

        // These handlers are subscribed here and removed in OnDestroy.
        matchmakingSystem.DisconnectClient += ClearLobbyDetails;
        gameLobby.DisconnectFromLobby += DisconnectCallback;
        NetworkManager.Singleton.OnClientDisconnectCallback += AnotherClientDisconnected;
    }
    /// <summary>
    /// Runs the search cooldown once per frame.
    /// </summary>
    protected override void Update() {
        base.Update();

        SearchCooldown();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Stops the create-lobby cooldown so it cannot touch the button after this object is
        // destroyed.
        StopAllCoroutines();

        createLobbyCooldownCoroutine = null;

        // Unity's bool conversion is false for destroyed objects, so unsubscribing is skipped for
        // any object that was already torn down.
        if (matchmakingSystem) { matchmakingSystem.DisconnectClient -= ClearLobbyDetails; }
        if (gameLobby) { gameLobby.DisconnectFromLobby -= DisconnectCallback; }
        if (NetworkManager.Singleton) { NetworkManager.Singleton.OnClientDisconnectCallback -= AnotherClientDisconnected; }
    }

    /// <summary>
    /// Creates the lobby with the name from lobbyNameSetting and the validated password,
    /// authenticating first. On success it switches to the lobby details and shows the password,
    /// which reads "Password: " with nothing after it for an open lobby. On failure it reopens the
    /// host settings for another try.
    /// </summary>
    private async void OnHost(string lobbyPassword) {
        if (gameLobby.ConnectedLobby != null) {
            return;
        }
        hostSettings.SetActive(false);

        hostingLobbyMessage.SetActive(true);
        await matchmakingSystem.Authenticate();
        await gameLobby.HostGame(lobbyNameSetting.text, lobbyPassword);

        hostingLobbyMessage.SetActive(false);
        if (gameLobby.ConnectedLobby != null) {
            lobbySearchResultsArea.SetActive(false);
            hostSettingsArea.SetActive(false);

            lobbyDetails.SetActive(true);
            connectedLobbyPassword.text = "Password: " + lobbyPassword;

            selectedLobbysId = "";
            lobbyTextInputField.text = "";
            RefreshLobbyDetails();
        } else {
            hostSettings.SetActive(true);
        }
    }

    /// <summary>
    /// Handles NetworkManager's disconnect for any client: it looks up the client's network id in
    /// GameLobby.ConnectedPlayers to get a slot index and resets that slot.
    /// </summary>
    private void AnotherClientDisconnected(ulong playerNetworkId) {
        int playerIndex = 0;
        gameLobby.ConnectedPlayers.TryGetValue(playerNetworkId, out playerIndex);

        // Put this player's Lobby details back to normal.
        ResetPlayerDetails(playerIndex);
    }

    // Called when the client fully disconnects from the LobbyService.
    private void DisconnectCallback()
    {
        // Hide the lobby details area.
        if (lobbyDetails)
        {
            lobbyDetails.SetActive(false);
        }

        // Open up the lobby search bar area.
        if (searchBarArea)
        {
            searchBarArea.SetActive(true);
        }
    }

    /// <summary>
    /// Returns one slot to its placeholder look: name "Player", no icon, ready toggle off and the
    /// slot hidden. Each array is bounds- and null-checked on its own, so an index past one array
    /// only skips that array.
    /// </summary>
    private void ResetPlayerDetails(int playerIndex)
    {
        if (playerIndex < playerNames.Length && playerNames[playerIndex] != null)
        {
            playerNames[playerIndex].text = "Player";
        }
        if (playerIndex < playerIcons.Length && playerIcons[playerIndex] != null)
        {
            playerIcons[playerIndex].sprite = null;
        }
        ReadyStateChanged(playerIndex, false);
        if (playerIndex < playerDetails.Length && playerDetails[playerIndex] != null)
        {
            playerDetails[playerIndex].SetActive(false);
        }
    }

    /// <summary>
    /// Subscribed to MatchmakingSystem.DisconnectClient. It resets both slots that
    /// RefreshLobbyDetails fills and blanks the input, name and password texts.
    /// </summary>
    private void ClearLobbyDetails() {
        lobbyTextInputField.text = "";
        connectedLobbyName.text = "";
        connectedLobbyPassword.text = "";

        ResetPlayerDetails(0);
        ResetPlayerDetails(1);
    }

    private void SearchCooldown() {
        if (!isSearchingForALobby && searchCooldownTimer > 0.0f) {
            // Subtracting deltaTime can overshoot below zero, for example 0.01 - 0.016 = -0.006,
            // which still counts as finished.
            searchCooldownTimer -= Time.deltaTime;

            if (searchCooldownTimer <= 0.0f && searchButton) {
                searchButton.interactable = true;
            }
        }
    }
    private IEnumerator CreateLobbyCooldown() {
        // WaitForSeconds uses scaled time, so the three-second wait grows longer if Time.timeScale
        // is lowered.
        yield return new WaitForSeconds(createNewLobbyCooldown);

        confirmCreateLobbyButton.interactable = true;
    }
}
