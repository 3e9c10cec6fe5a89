/*
 * Spawns decorative counter images just above the top of the screen on two independent timers:
 * player sprites every 0.3 seconds and power-up sprites every second. Counters are kept in a fixed
 * ring of 120. New ones are instantiated until the ring is full, and after that slots are reused
 * in order through BackgroundCounter.MoveOnScreen.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuBackground : MonoBehaviour {

    private const float maximumPlayerCounterSpawnTime = 0.3f;
    private const float maximumPowerUpCounterSpawnTime = 1.0f;

    [SerializeField]
    private GameObject backgroundCounter = null;
    /// <summary>
    /// Once the last slot is non-null the ring is full and spawning switches to reuse.
    /// </summary>
    private BackgroundCounter[] backgroundCounters = new BackgroundCounter[120];
    private int backgroundCounterIndex = 0;
    [SerializeField]
    private Sprite[] playerCounterSprites = null;
    private float playerCounterSpawnTimer = 0.0f;
    [SerializeField]
    private Sprite[] powerUpCounterSprites = null;
    private float powerUpCounterSpawnTimer = 0.0f;

    private void Update() {
        SpawnCounterLoop(playerCounterSprites, ref playerCounterSpawnTimer, maximumPlayerCounterSpawnTime);
        SpawnCounterLoop(powerUpCounterSprites, ref powerUpCounterSpawnTimer, maximumPowerUpCounterSpawnTime);
    }

    /// <summary>
    /// The timer is passed by ref so each caller's own field is counted down. When it runs out it
    /// is reset and one counter is placed.
    /// </summary>
    private void SpawnCounterLoop(Sprite[] countersToSpawn, ref float spawnTimer, float maximumSpawnTime) {
        if (spawnTimer > 0.0f){ spawnTimer -= Time.deltaTime; return; }
        spawnTimer = maximumSpawnTime;

        // Get the size of the background counter prefab.
        float backgroundCounterSize = backgroundCounter.GetComponent<Image>().sprite.textureRect.width;
        
        int counterIndex = Random.Range(0, countersToSpawn.Length);
        
        // x keeps a margin one counter width wide from both screen edges, and y starts one width
        // above the top of the screen.
        float xPosition = Random.Range(backgroundCounterSize, Screen.width - backgroundCounterSize);
        float yPosition = Screen.height + backgroundCounterSize;
        Vector2 spawnPosition = new Vector2(xPosition, yPosition);

        // Reuse the background counter from the list.
        if (backgroundCounters[backgroundCounters.Length - 1]) {
            MoveCounter(spawnPosition);
            backgroundCounters[backgroundCounterIndex].GetComponent<Image>().sprite = countersToSpawn[counterIndex];
            backgroundCounterIndex++;
        }
        // Spawn new background counter until it's fully populated.
        else {
            SpawnCounter(spawnPosition);
            backgroundCounters[backgroundCounterIndex].GetComponent<Image>().sprite = countersToSpawn[counterIndex];
            backgroundCounterIndex++;
        }
    }
    private void SpawnCounter(Vector2 spawnPosition) {
        BackgroundCounter counter = Instantiate(backgroundCounter, spawnPosition, Quaternion.identity, transform).GetComponent<BackgroundCounter>();
        backgroundCounters[backgroundCounterIndex] = counter;
    }
    private void MoveCounter(Vector2 spawnPosition) {
        if (backgroundCounterIndex >= backgroundCounters.Length) {
            backgroundCounterIndex = 0;
        }
        // A counter that is still on screen is left where it is.
        if (backgroundCounters[backgroundCounterIndex].IsOnScreen) { return; }
        backgroundCounters[backgroundCounterIndex].MoveOnScreen(spawnPosition);
    }
}
