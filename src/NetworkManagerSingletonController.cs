using UnityEngine;

public class NetworkManagerSingletonController : MonoBehaviour
{
  // Singleton instance of the NetworkManager
  private static NetworkManagerSingletonController singleton;


  private void Awake()
  {
    // If there is no existing instance of the NetworkManager, set this as the instance
    if (!singleton)
    {
      singleton = this;
    }
    else
    {
      // If there is an existing instance, destroy this duplicate instance
      Destroy(gameObject);
    }
  }
}
