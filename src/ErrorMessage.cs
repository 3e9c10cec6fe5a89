using UnityEngine;
using TMPro;

public class ErrorMessage : MonoBehaviour
{
    public static ErrorMessage Singleton { get; private set; } = null;
    [SerializeField]
    [Tooltip("The game-object that's enabled when an error message appears.")]
    private GameObject errorMessageOverlay = null;
    [SerializeField]
    [Tooltip("The text component that displays the error message.")]
    private TextMeshProUGUI errorMessageText = null;



    /* Methods */

    public void OpenMessage()
    {
        ToggleMessageState(true);
    }

    public void CloseMessage()
    {
        ToggleMessageState(false);
    }

    /// <summary>
    /// Null or empty input leaves the current text and dialog state unchanged, so it cannot be used
    /// to clear or close the dialog.
    /// </summary>
    public void SetMessage(string newErrorMessage)
    {
        // Don't set the message if it's null or empty.
        if (string.IsNullOrEmpty(newErrorMessage))
        {
            return;
        }

        // Set the error message.
        errorMessageText.text = newErrorMessage;

        // Open the error dialog.
        OpenMessage();
    }



    /* Functions */

    private void Awake()
    {
        // If this is not the first instance of the error message, destroy it.
        if (Singleton && Singleton != this)
        {
            // Only the game object is destroyed; Singleton keeps pointing at the first instance.
            Destroy(gameObject);
        }
        else
        {
            // Singleton assignment.
            Singleton = this;

            // This object persists across scenes.
            DontDestroyOnLoad(gameObject);
        }
    }

    /// <summary>
    /// Runs after Awake, and a later scene's duplicate is destroyed before its own Start, so the
    /// overlay is hidden once when the surviving instance starts.
    /// </summary>
    private void Start()
    {
        // Close the error message by default at the start of the scene.
        errorMessageOverlay.SetActive(false);
    }

    private void ToggleMessageState(bool enabled)
    {
        errorMessageOverlay.SetActive(enabled);
    }
}
