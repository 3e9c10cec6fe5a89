/*
 * Main menu: sets a software cursor from defaultCursor at start, opens the submenu on Play and
 * quits the application on Quit.
 */
using UnityEngine;

public class MainMenu : Menu {

    [SerializeField]
    private Texture2D defaultCursor = null;

    protected override void Start()
    {
        base.Start();

        Cursor.SetCursor(defaultCursor, Vector2.zero, CursorMode.ForceSoftware);
    }

    public void OnPlay() {
        subMenu.Open();
    }
    public void OnQuit() {
        Application.Quit();
    }
}
