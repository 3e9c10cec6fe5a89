using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Unity.Netcode;
using MutatorNamespace;
using TMPro;

/// <summary>
/// Radial picker for the three interactive power-ups, keyed by each power-up's PowerUpIndex so that
/// option indexes, icon slots and player power-up slots all line up.
/// </summary>
public class SelectionWheel : NetworkBehaviour
{
    private Dictionary<int, IInteractiveMutator> options = new Dictionary<int, IInteractiveMutator>();
    private EventSystem eventSystem = null;
    private GraphicRaycaster graphicRaycaster = null;
    private PointerEventData pointerEventData = null;

    [SerializeField]
    private Image backImage = null;
    /// <summary>
    /// Sized for three power-ups; a PowerUpIndex of 3 or more would overflow this array.
    /// </summary>
    private Image[] optionIcons = new Image[(int)Mutator.InteractiveTypes.Count];
    private IInteractiveMutator selectedOption = null;
    private GameManager gameManager = null;
    private MutatorManager mutatorManager = null;
    private CursorScript cursorScript = null;

    private void Start()
    {
        FindComponents();

        // Options must be registered before the icon lookups below, which index by the same
        // PowerUpIndex values.
        AddOption(mutatorManager.BridgeGapPowerUp);
        AddOption(mutatorManager.BombPowerUp);
        AddOption(mutatorManager.FlingPowerUp);

        optionIcons[mutatorManager.BridgeGapPowerUp.PowerUpIndex] = GameObject.FindGameObjectWithTag("Bridge Gap Selection Wheel Icon").GetComponent<Image>();
        optionIcons[mutatorManager.BombPowerUp.PowerUpIndex] = GameObject.FindGameObjectWithTag("Bomb Selection Wheel Icon").GetComponent<Image>();
        optionIcons[mutatorManager.FlingPowerUp.PowerUpIndex] = GameObject.FindGameObjectWithTag("Fling Selection Wheel Icon").GetComponent<Image>();
        
        RefreshPowerUpIcons();
        RefreshBackButton();

        // Starts with nothing selected and hidden until a player opens the wheel.
        SelectOption(-1);
        gameObject.SetActive(false);
    }

    private void FindComponents()
    {
        eventSystem = GameObject.FindGameObjectWithTag("Canvas").GetComponent<EventSystem>();
        graphicRaycaster = GameObject.FindGameObjectWithTag("Canvas").GetComponent<GraphicRaycaster>();
        gameManager = GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameManager>();
        mutatorManager = GameObject.FindGameObjectWithTag("Mutator Manager").GetComponent<MutatorManager>();
        // The tag lookups here throw if a tagged object is absent, so every tag must exist in the
        // scene.
        cursorScript = GameObject.FindGameObjectWithTag("Cursor Helper Icon").GetComponent<CursorScript>(); // This has to be a FindWithTag instead, because FindAnyObjectByType doesn't work on inactive objects
    }

    public void AddOption(IInteractiveMutator option)
    {
        // Ignores a duplicate power-up; a different power-up sharing an index would still make Add
        // throw.
        if (options.ContainsValue(option))
            return;
        options.Add(option.PowerUpIndex, option);
    }

    // This overload is for when a player hovers over an option on their own
    public void SelectOption(int optionIndex)
    {
        // An unknown index leaves selectedOption null too, because TryGetValue writes default on a
        // miss.
        if (optionIndex == -1)
            selectedOption = null;
        options.TryGetValue(optionIndex, out selectedOption);
    }

    // This overload is for assigning which power up the local player is highlighting with their mouse
    public void SelectOption() // This function is only designed to set the local player's power up for when the match starts or it's the local player's turn
    {
        pointerEventData = new PointerEventData(eventSystem);
        pointerEventData.position = Input.mousePosition;

        List<RaycastResult> raycastResults = new List<RaycastResult>();
        // Raycasts the UI under the mouse and takes the first result that is a wheel option.
        graphicRaycaster.Raycast(pointerEventData, raycastResults);

        foreach (RaycastResult result in raycastResults)
        {
            if (result.gameObject.TryGetComponent<SelectionWheelOption>(out SelectionWheelOption option))
            {
                SelectOption(option.OptionIndex);
                break;
            }
        }

        // Assigning new movement power up for the local player
        int selectedPowerUpIndex = selectedOption != null ? selectedOption.PowerUpIndex : -1;
        Sprite selectedIconSprite = selectedOption != null ? (selectedOption as MutatorNamespace.Mutator)?.Icon : null;
        cursorScript.ChangeHelperIcon(selectedIconSprite);
        // Offline both players share one machine, so the choice goes to whoever's turn it is;
        // online it goes to the local player.
        if (!MatchmakingSystem.IsOnline)
        {
            gameManager.WhoseTurnIsIt.SelectPowerUp(selectedPowerUpIndex);
        }
        else
        {
            gameManager.ChosenPlayer.SelectPowerUp(selectedPowerUpIndex);
            // Only a joining client sends the choice to the server, since the host's local change
            // already lives on the server.
            if (MatchmakingSystem.IsJoiningClient)
            {
                gameManager.ChosenPlayer.SelectPowerUpServerRpc(gameManager.ChosenPlayer.Name, selectedOption != null ? selectedOption.PowerUpIndex : -1);
            }
        }

        // Picking, or releasing over empty space, always closes the wheel.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// White marks a power-up the current player holds, black one they don't, judged by a null slot
    /// in their PowerUps.
    /// </summary>
    public void RefreshPowerUpIcons()
    {
        foreach (KeyValuePair<int, IInteractiveMutator> option in options)
        {
            IInteractiveMutator powerUp = gameManager.WhoseTurnIsIt.PowerUps[option.Value.PowerUpIndex];
            Color optionHighlight = powerUp != null ? Color.white : Color.black;
            optionIcons[option.Key].color = optionHighlight;
        }
    }

    public void RefreshBackButton()
    {
        if (!gameManager) // When the selection wheel spawns in and refreshes its icons, the game manager reference is null because the network object spawns first, so it needs a refresher
            gameManager = GameObject.FindGameObjectWithTag("Game Manager")?.GetComponent<GameManager>();
        if (!gameManager)
            return;

        // The back image shows the current player's sprite offline and the local player's sprite
        // online.
        if (!MatchmakingSystem.IsOnline)
            backImage.sprite = gameManager.WhoseTurnIsIt.Sprite;
        else
            backImage.sprite = gameManager.ChosenPlayer.Sprite;
    }

    /// <summary>
    /// collected true turns the icon white, false turns it black. A powerUpIndex of -1 is ignored.
    /// </summary>
    public void PowerUpStateChanged(int playerIndex, int powerUpIndex, bool collected)
    {
        if (!gameManager) // When the selection wheel spawns in and refreshes its icons, the game manager reference is null because the network object spawns first, so it needs a refresher
            gameManager = GameObject.FindGameObjectWithTag("Game Manager")?.GetComponent<GameManager>();
        if (!gameManager)
            return;

        Color highlightColour = collected ? Color.white : Color.black;

        if (powerUpIndex == -1)
            return;

        if (!MatchmakingSystem.IsOnline)
        {
            optionIcons[powerUpIndex].color = highlightColour;
        }
        else
        {
            // Online, only changes to the local player's power-ups touch the wheel, so the
            // opponent's collections never show here.
            if (playerIndex == gameManager.ChosenPlayer.Index)
            {
                optionIcons[powerUpIndex].color = highlightColour;
            }
        }
    }
}
