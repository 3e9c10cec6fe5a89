/*
 * Handlers for the side panel's reset, main-menu and quit buttons. Start caches the game manager
 * and any matchmaking system. Leaving for the main menu goes through that system when one exists,
 * and otherwise loads the scene directly.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Netcode;

public class SidePanelMenuButtons : NetworkBehaviour
{
    private GameManager gameManager = null;
    private MatchmakingSystem matchmakingSystem = null;

    private void Start()
    {
        gameManager = GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameManager>();
        matchmakingSystem = MatchmakingSystem.Singleton ?? FindAnyObjectByType<MatchmakingSystem>();
    }

    public void OnResetGame()
    {
        gameManager.ResetGame();
    }

    public void OnLoadMainMenu()
    {
        if (!matchmakingSystem)
        {
            SceneManager.LoadScene("Main Menu", LoadSceneMode.Single);
            return;
        }

        matchmakingSystem.LoadMainMenu();
    }

    public void OnQuitGame()
    {
        Application.Quit();
    }
}
