using UnityEngine;

public class DestroyAfterSetTime : MonoBehaviour
{
    /// <summary>
    /// Counted down once per frame, so zero or less destroys the object on its first Update.
    /// </summary>
    [SerializeField]
    [Tooltip("The amount of time this game-object will exist for before it's destroyed.")]
    private float lifetime = 0f; // Time in seconds.



    /* Functions */

    private void Update()
    {
        // Lower this game-object's lifetime value.
        lifetime -= Time.deltaTime;

        // The game-object has exceeded its lifetime.
        if (lifetime <= 0f)
        {
            Destroy(gameObject);
        }
    }
}
