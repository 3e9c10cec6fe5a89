/*
 * Scrolls a Scrollbar on the same object with the mouse wheel, but only while ToggleScrollable has
 * set the over-zone flag. Update checks the wheel every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollZone : MonoBehaviour
{
  [SerializeField]
  [Range(0.01f, 1)]
  [Tooltip("Affects how quickly the scrollable zone is read through. 0.5 = default value. 1 = max speed.")]
  private float scrollSensitivity = 0.5f;

  private bool cursorOverScrollZone = false;
  
  private Scrollbar scrollbar = null;


  public void ToggleScrollable(bool enabled)
  {
    cursorOverScrollZone = enabled;
  }


  void Awake()
  {
    scrollbar = GetComponent<Scrollbar>();
  }


  // Update is called once per frame
  void Update()
  {
    Scroll();
  }


  private void Scroll()
  {
    if ((cursorOverScrollZone == false) || (Input.mouseScrollDelta == Vector2.zero)) { return; }

    // Wheel-up, a positive y, lowers the value. For example, y = 1 at a sensitivity of 0.5
    // subtracts 0.5, and Scrollbar keeps the value within 0 to 1.
    scrollbar.value -= Input.mouseScrollDelta.y * scrollSensitivity;
  }
}
