/*
 * Base class for menus linked into a chain through parentMenu and subMenu. Opening a menu first
 * opens its parent if that parent is inactive, then activates the menu. If the menu has a
 * GridLayoutGroup, it also slides the menu, and optionally its parent, along moveDirection.
 * Closing closes any open submenu first and slides back by the same amount, so an open followed by
 * a close leaves positions unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class Menu : MonoBehaviour {

    [SerializeField]
    protected Menu parentMenu = null;
    [SerializeField]
    protected Menu subMenu = null;

    [SerializeField]
    [Tooltip("True if this menu should be repositioned when its submenu is opened or closed.")]
    private bool moveOnToggleSubmenu = false;
    [SerializeField]
    [Tooltip("The direction this menu moves when it's opened.")]
    private Vector2 moveDirection = Vector2.left;
    private GridLayoutGroup gridLayoutGroup = null;

    public virtual void Open() {
        if (gameObject.activeSelf) { return; }

        ToggleState(true);
    }
    public virtual void Close() {
        // Already inactive: returning prevents moving the menu back a second time.
        if (!gameObject.activeSelf) { return; }

        // The submenu closes first, so it slides back before this menu is hidden.
        if (subMenu && subMenu.gameObject.activeInHierarchy) {
            subMenu.Close();
        }

        ToggleState(false);
    }

    protected virtual void Awake()
    {
        // Searches inactive children too, because menus may start disabled.
        gridLayoutGroup = GetComponentInChildren<GridLayoutGroup>(true);
    }
    protected virtual void Start() { }
    protected virtual void Update() { }

    protected virtual void OnDestroy() { }

    private void ToggleState(bool enabled)
    {
        // Open the parent menu for this submenu.
        if (enabled && parentMenu && !parentMenu.gameObject.activeSelf) {
            parentMenu.Open();
        }

        gameObject.SetActive(enabled);

        if (!gridLayoutGroup) { return; }

        Vector2 direction = Vector2.zero;
        float distance = 0.0f;

        // Move the parent menu to the side.
        if (parentMenu && parentMenu.moveOnToggleSubmenu) {
            direction = enabled ? parentMenu.moveDirection : -parentMenu.moveDirection;
            // The parent moves by this menu's cell width, not by its own.
            distance = gridLayoutGroup.cellSize.x;

            MoveMenu(parentMenu, direction, distance, 0);
        }

        // Move this menu to the side.
        direction = enabled ? moveDirection : -moveDirection;
        distance = gridLayoutGroup.cellSize.x;

        MoveMenu(this, direction, distance, 0);
    }
    private void MoveMenu(Menu menu, Vector3 direction, float distance, int padding) {
        menu.gridLayoutGroup.padding.right = padding;
        // The offset is cell width times the number of ancestors of the menu running ToggleState.
        // For a menu two levels deep with 400-wide cells, ParentMenuCount returns 2 and the shift
        // is 800 units.
        menu.gridLayoutGroup.transform.position += direction.normalized * ParentMenuCount(0) * distance;
    }
    /// <summary>
    /// Counts ancestors by recursing up parentMenu with a running total; a top-level menu returns
    /// 0.
    /// </summary>
    private int ParentMenuCount(int count) {
        if (parentMenu) {
            return parentMenu.ParentMenuCount(++count);
        }
        return count;
    }
}
