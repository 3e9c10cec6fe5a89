/*
 * Toggles pausing with Escape. Open and Close only show or hide the submenu and leave this menu's
 * own object and position alone. isPaused flips on each press, so presses alternate between
 * opening and closing.
 */
using UnityEngine;

public class PauseMenu : Menu {

    private bool isPaused = false;

    private OptionsMenu optionsMenu = null;

    public override void Open()
    {
        subMenu.Open();
    }
    public override void Close() {
        if (subMenu && subMenu.gameObject.activeInHierarchy) {
            subMenu.Close();
        }
    }

    public void TogglePause() {
        isPaused = !isPaused;
        if (isPaused) {
            Open();
        } else if(!isPaused){
            Close();
        }
    }

    protected override void Start() {
        base.Start();

        // The OptionsMenu is disabled by default so therefore not persistent. 
        // Therefore use FindAnyObjectByType and set the FindObjectsInactive parameter to Include.
        optionsMenu = FindAnyObjectByType<OptionsMenu>(FindObjectsInactive.Include);
        if (optionsMenu) {
            // Loading here restores SFXVolume at start, because Awake does not run on the options
            // menu while it is inactive.
            optionsMenu.LoadSettings();
        }
    }
    protected override void Update() {
        base.Update();

        HandleInput();
    }

    private void HandleInput() {
        if (Input.GetKeyDown(KeyCode.Escape)){
            TogglePause();
        }
    }
}
