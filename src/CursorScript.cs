using UnityEngine;
using UnityEngine.UI;
using Unity.Netcode;

public class CursorScript : NetworkBehaviour
{
    [SerializeField] private Image cursorHelperIcon = null;
    private GameManager gameManager = null;



    /* Methods */

    public void ToggleHelperIcon(bool enabled)
    {
        // Enable/disable the helper icon sprite.
        cursorHelperIcon.enabled = enabled;
    }



    /* Functions */

    private void Start()
    {
        // The game manager must exist and be tagged before this Start runs.
        gameManager = GameObject.FindWithTag(
            "Game Manager").GetComponent<GameManager>();

        // Start off with the chosen player's cursor.
        if (MatchmakingSystem.IsOnline)
        {
            // Online, the cursor is set once here from the chosen player and Update leaves it
            // alone.
            Cursor.SetCursor(gameManager.ChosenPlayer.CursorTexture, Vector2.zero, CursorMode.ForceSoftware);
        }

        // Start off with no helper icon.
        ChangeHelperIcon(null);
    }

    private void Update()
    {
        if (!MatchmakingSystem.IsOnline)
        {
            // Offline, the cursor is re-set every frame so it always shows the player whose turn
            // it is.
            Cursor.SetCursor(gameManager.WhoseTurnIsIt.CursorTexture, Vector2.zero, CursorMode.ForceSoftware);
        }

        // An offset from the mouse's position, adjusting for the canvas's size.
        Vector3 offset = new Vector3(25f, 5f, 0f);

        // Make the cursor follow the mouse's position.
        transform.position = Input.mousePosition + offset;
    }

    /// <summary>
    /// A null sprite hides the icon and leaves the previous sprite in place.
    /// </summary>
    public void ChangeHelperIcon(Sprite cursorIcon = null)
    {
        // New icon is null/empty.
        if (cursorIcon == null)
        {
            // Disable the helper icon.
            ToggleHelperIcon(false);
        }
        // New icon is non-null.
        else
        {
            // Change the helper icon sprite.
            cursorHelperIcon.sprite = cursorIcon;

            // Enable the helper icon.
            ToggleHelperIcon(true);
        }
    }
}
