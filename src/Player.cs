/*
 * Tracks one player's score, scoring and blocking streaks and collected power-ups, and keeps them
 * in step between the host and a joining client. The host, or the only machine when offline,
 * writes the NetworkVariables, while a joining client subscribes to their OnValueChanged events
 * and refreshes its labels from those callbacks. Power-up collection and removal on the host are
 * mirrored to joining clients through ClientRpcs that send only an index. Every power-up change
 * raises PowerUpStateChanged, which Start wires to the three mutators and the selection wheel. The
 * static LastScorer and LastBlocker are shared by all players and decide whose streak resets.
 */
using Unity.Netcode;
using Unity.Networking.Transport;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using MutatorNamespace;

public class Player : NetworkBehaviour
{
  [SerializeField] private string playerName = "";
  /// <summary>
  /// The setter is empty, so assignments through Name are discarded. FindComponents also uses the
  /// value to build a tag.
  /// </summary>
  public string Name { get => playerName; private set { } }

  [SerializeField] private int index = 0;
  public int Index { get => index; private set { } }


  [SerializeField]
  [Tooltip("The type of counter associated with this player.")]
  private GameObject counter = null;
  public GameObject Counter { get => counter; private set { } }


  [SerializeField]
  [Tooltip("An image that represents the player's counter type.")]
  private Sprite sprite = null;
  public Sprite Sprite { get => sprite; private set { } }


  [SerializeField]
  [Tooltip("The cursor that's associated with the player's counter type.")]
  private Texture2D cursorTexture = null;
  public Texture2D CursorTexture { get => cursorTexture; private set { } }


  private CursorScript cursorScript = null;


  public NetworkVariable<int> Score { get; private set; } = new NetworkVariable<int>();
  private Text scoreText = null;


  private const string scoreStreakLabel = "Score Streak: +";
  public NetworkVariable<int> ScoreStreak { get; private set; } = new NetworkVariable<int>();

  [SerializeField]
  [Tooltip("The text element that displays this player's current scoring streak.")]
  private TextMeshProUGUI scoreStreakText = null;


  private const string blockStreakLabel = "Block Streak: +";
  public NetworkVariable<int> BlockStreak { get; private set; } = new NetworkVariable<int>();


  /// <summary>
  /// Static, so every Player instance shares these and sees the same current streak holder.
  /// </summary>
  public static Player LastScorer { get; private set; } = null;
  public static Player LastBlocker { get; private set; } = null;

  [SerializeField]
  [Tooltip("The text element that displays this player's current scoring streak.")]
  private TextMeshProUGUI blockStreakText = null;


  private new AudioSource audio = null;


  [SerializeField]
  [Tooltip("The sound to play when a scoring line is created.")]
  private AudioClip scoringLineCreated = null;

  [SerializeField]
  private float scoringLineCreatedVolume = 0.92f;


  [SerializeField]
  [Tooltip("The sound to play when a scoring line is created.")]
  private AudioClip scoringLineBlocked = null;

  [SerializeField]
  private float scoringLineBlockedVolume = 0.72f;


  private GameManager gameManager = null;


  /// <summary>
  /// Indexed by each power-up's PowerUpIndex; judging by the switches below, slots 0, 1 and 2 hold
  /// bridge gap, bomb and fling. A null slot means that power-up is not held.
  /// </summary>
  private IInteractiveMutator[] collectedPowerUps = new IInteractiveMutator[(int)Mutator.InteractiveTypes.Count];
  public IInteractiveMutator[] PowerUps { get => collectedPowerUps; private set { } }
  // -1 value = no power up selected.
  private int selectedPowerUpIndex = -1;
  /// <summary>
  /// The setter stores the given power-up's own PowerUpIndex, and stores -1 when given null.
  /// </summary>
  public IInteractiveMutator SelectedPowerUp { get => selectedPowerUpIndex == -1 ? null : PowerUps[selectedPowerUpIndex]; private set => selectedPowerUpIndex = (value == null) ? -1 : value.PowerUpIndex; }

  /// <summary>
  /// Arguments are the player index, the power-up index (-1 means all) and whether the power-up is
  /// now held.
  /// </summary>
  public UnityEvent<int, int, bool> PowerUpStateChanged { get; private set; } = new UnityEvent<int, int, bool>();

  // "Bridge Gap", "Bomb", and "Fling"
  private MutatorManager mutatorManager = null;
  /// <summary>
  /// These flags are written only when this machine is not a joining client.
  /// </summary>
  private NetworkVariable<bool> canBridge = new NetworkVariable<bool>();
  private NetworkVariable<bool> canBomb = new NetworkVariable<bool>();
  private NetworkVariable<bool> canFling = new NetworkVariable<bool>();
  public bool CanBridge { get => canBridge.Value; private set => canBridge.Value = value; }
  public bool CanBomb { get => canBomb.Value; private set => canBomb.Value = value; }
  public bool CanFling { get => canFling.Value; private set => canFling.Value = value; }
  
  

  public override void OnNetworkSpawn()
  {
    base.OnNetworkSpawn();
    // Online, the variables are set up here rather than in Awake.
    InitialiseNetworkVariables();
  }

  public void Collect(IInteractiveMutator powerUp)
  {
    if (powerUp == null)
    {
      return;
    }

    // The power-up goes into the slot for its own index, so collecting the same type again
    // overwrites the slot.
    PowerUps[powerUp.PowerUpIndex] = powerUp;
    SetPowerUpBool(powerUp.PowerUpIndex, true);

    if (MatchmakingSystem.IsHostClient)
    {
      // Only the index is sent; each joining client fills the slot from its own MutatorManager.
      CollectJoiningClientRpc(powerUp.PowerUpIndex);
    }
  }

  [ClientRpc]
  public void CollectJoiningClientRpc(int powerUpIndex)
  {
    // The host already stored the instance in Collect and raised the event through SetPowerUpBool.
    if (MatchmakingSystem.IsHostClient) { return; }

    // An index outside 0–2 leaves the array unchanged but still raises the event below.
    switch (powerUpIndex)
    {
      case 0:
        PowerUps[powerUpIndex] = mutatorManager.BridgeGapPowerUp;
        break;
      case 1:
        PowerUps[powerUpIndex] = mutatorManager.BombPowerUp;
        break;
      case 2:
        PowerUps[powerUpIndex] = mutatorManager.FlingPowerUp;
        break;
    }

    PowerUpStateChanged?.Invoke(index, powerUpIndex, true);
  }

  public bool HasPowerUp(int powerUpIndex)
  {
    if (PowerUps[powerUpIndex] == null)
    {
      return false;
    }
    else
    {
      return true;
    }
  }

  public void SelectPowerUp(int powerUpIndex)
  {
    // An out-of-range index or an empty slot clears the selection instead of selecting nothing
    // valid.
    if ((powerUpIndex < 0) || (powerUpIndex >= PowerUps.Length) || (PowerUps[powerUpIndex] == null))
    {
      selectedPowerUpIndex = -1;
    }
    else
    {
      selectedPowerUpIndex = powerUpIndex;
    }
  }


  /// <summary>
  /// RequireOwnership is false, so a client can send a selection for a player object it does not
  /// own. Strings other than "Cross" and "Circle" are ignored.
  /// </summary>
  [ServerRpc(RequireOwnership = false)]
  public void SelectPowerUpServerRpc(string player, int powerUpIndex)
  {
    if (player == "Cross")
    {
      gameManager.Cross.SelectPowerUp(powerUpIndex);
    }
    else if (player == "Circle")
    {
      gameManager.Circle.SelectPowerUp(powerUpIndex);
    }
  }

  public bool UsePowerUp(int pressedTile, ref bool placeCounterAfterUse)
  {
    if ((SelectedPowerUp == null) || (PowerUps[selectedPowerUpIndex] == null))
    {
      return false;
    }
    
    // Use may set placeCounterAfterUse to tell the caller whether a counter should still be
    // placed.
    bool validMutation = PowerUps[selectedPowerUpIndex].Use(pressedTile, ref placeCounterAfterUse);

    if (validMutation == false)
    {
      return false;
    }
    else
    {
      // A power-up is consumed only on a valid use: its flag is cleared and the event raised, then
      // the slot is emptied and the cursor helper icon is cleared.
      SetPowerUpBool(selectedPowerUpIndex, false);
      RemovePowerUp(selectedPowerUpIndex);
      cursorScript.ChangeHelperIcon(null);
      return validMutation;
    }
  }

  // Pass index as -1 to remove all power ups
  public void RemovePowerUp(int powerUpIndex)
  {
    // The host forwards the removal before changing its own state; the RPC handler returns at once
    // on the host.
    if (MatchmakingSystem.IsHostClient)
    {
      RemovePowerUpJoiningClientRpc(powerUpIndex);
    }

    if (powerUpIndex == -1)
    {
      // A fresh array replaces the old one, so the PowerUps getter returns the new, empty array
      // from then on.
      collectedPowerUps = new IInteractiveMutator[(int)Mutator.InteractiveTypes.Count];
      selectedPowerUpIndex = -1;

      if (MatchmakingSystem.IsJoiningClient == false)
      {
        canBridge.Value = false;
        canBomb.Value = false;
        canFling.Value = false;
      }

      PowerUpStateChanged?.Invoke(index, powerUpIndex, false);
    }
    else
    {
      if ((powerUpIndex >= PowerUps.Length) || (PowerUps[powerUpIndex] == null))
      {
        return;
      }

      // If the power up is removed by the Server in an online game, the player
      // instance of the user trying to remove their power up does not yet
      // reflect that. None of these NetworkVariables are being updated on 
      // the Client because they are set on the Server.
      // The ClientRpc should be used on the Client that is not attempting
      // to remove their power up (and hence is not affected).
      if (MatchmakingSystem.IsJoiningClient == false)
      {
        // A joining client cannot write these server-owned variables, so it only clears its local
        // slot.
        SetPowerUpBool(powerUpIndex, false);
      }

      if (powerUpIndex == selectedPowerUpIndex)
      {
        selectedPowerUpIndex = -1;
      }

      PowerUps[powerUpIndex] = null;
    }
  }

  [ClientRpc]
  public void RemovePowerUpJoiningClientRpc(int powerUpIndex)
  {
    if (MatchmakingSystem.IsHostClient) { return; }

    RemovePowerUp(powerUpIndex);
    // On a joining client SetPowerUpBool returns early, so for a single index this is the event
    // that tells listeners about the removal.
    PowerUpStateChanged?.Invoke(index, powerUpIndex, false);
  }

  /// <summary>
  /// Move type 0 adds pointsScored plus the current score streak, type 1 adds 1 plus the block
  /// streak and ignores pointsScored, and type 2 adds pointsScored alone. For example, type 0 with
  /// 3 points and a streak of 2 adds 5, then the streak becomes 3.
  /// </summary>
  public void ScorePoints(int scoringMoveType, int pointsScored)
  {
    // A joining client cannot write Score and receives changes through ScoreChanged.
    if (MatchmakingSystem.IsJoiningClient) { return; }

    switch (scoringMoveType)
    {
      case 0:
        Score.Value += pointsScored + ScoreStreak.Value;
        SetScoreStreak(scoringMoveType);
        PlayScoringLineSoundGlobal(scoringMoveType, scoringLineCreated, scoringLineCreatedVolume);
        break;
      case 1:
        Score.Value += 1 + BlockStreak.Value;
        SetScoreStreak(scoringMoveType);
        PlayScoringLineSoundGlobal(scoringMoveType, scoringLineBlocked, scoringLineBlockedVolume);
        break;
      case 2:
        Score.Value += pointsScored;
        break;
      default:
        // Any other move type also records this player as LastScorer, without changing a streak.
        LastScorer = this;
        Score.Value += pointsScored;
        break;
    }

    // The host refreshes its text directly here; a joining client refreshes through the
    // OnValueChanged callback.
    RefreshScoreText();
  }

  public void ResetScore()
  {
    if (MatchmakingSystem.IsJoiningClient) { return; }

    Score.Value = 0;
    ScoreStreak.Value = 0;
    BlockStreak.Value = 0;
    // Because these are static, this clears the streak holders for both players.
    LastScorer = null;
    LastBlocker = null;

    RefreshScoreText();
    RefreshScoreStreakTexts();
  }

  public void PlayScoringLineSoundGlobal(int scoringMoveType, AudioClip scoringLineSound, float volume)
  {
    // Offline, the sound plays locally. Online, only the host sends the RPC, which plays the sound
    // on every client, the host included. On a joining client this call does nothing.
    if (MatchmakingSystem.IsOnline == false)
    {
      PlayScoringLineSoundLocal(scoringLineSound, volume);
    }
    else if (MatchmakingSystem.IsHostClient)
    {
      // The clip itself is not sent; each receiver picks its clip from the move type.
      PlayScoringLineSoundClientRpc(scoringMoveType, volume);
    }
  }

  public void PlayScoringLineSoundLocal(AudioClip scoringLineSound, float volume)
  {
    audio.clip = scoringLineSound;
    // The volume is scaled by the global SFX setting; for example, 0.92 × 0.5 gives 0.46.
    volume *= OptionsMenu.SFXVolume;
    audio.volume = volume;
    audio.Play();
  }

  void Awake()
  {
    // Offline there is no network spawn, so the variables are initialised here.
    if (MatchmakingSystem.IsOnline == false)
    {
      InitialiseNetworkVariables();
    }

    audio = GetComponent<AudioSource>();
  }

  // Useful to do on Start() rather to ensure ALL GameObjects have invoked Awake()
  void Start()
  {
    // FindComponents must run first, because mutatorManager is used straight after it.
    FindComponents();

    PowerUpStateChanged.AddListener(((IInteractiveMutator)mutatorManager.BridgeGapPowerUp).PowerUpStateChanged);
    PowerUpStateChanged.AddListener(((IInteractiveMutator)mutatorManager.BombPowerUp).PowerUpStateChanged);
    PowerUpStateChanged.AddListener(((IInteractiveMutator)mutatorManager.FlingPowerUp).PowerUpStateChanged);

    // Inactive objects are included, so the wheel is found even while hidden.
    PowerUpStateChanged.AddListener(FindAnyObjectByType<SelectionWheel>(FindObjectsInactive.Include).PowerUpStateChanged);
  }

  private void FindComponents()
  {
    // The tag is built from the player name; for example, "Cross" gives "Cross Score".
    scoreText = GameObject.FindGameObjectWithTag(Name + " Score").GetComponent<Text>();
    cursorScript = GameObject.FindGameObjectWithTag("Cursor Helper Icon").GetComponent<CursorScript>();
    gameManager = GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameManager>();
    mutatorManager = GameObject.FindGameObjectWithTag("Mutator Manager").GetComponent<MutatorManager>();
  }

  private void InitialiseNetworkVariables()
  {   
    // Joining clients only listen for changes, while the host or offline game writes the starting
    // values.
    if (MatchmakingSystem.IsJoiningClient)
    {
      Score.OnValueChanged += ScoreChanged;
      ScoreStreak.OnValueChanged += ScoreStreakChanged;
      BlockStreak.OnValueChanged += BlockStreakChanged;
    }
    else
    {
      Score.Value = 0;
      ScoreStreak.Value = 0;
      BlockStreak.Value = 0;

      canBridge.Value = false;
      canBomb.Value = false;
      canFling.Value = false;
    }
  }

  // Helper to set boolean values for power ups base on index.
  private void SetPowerUpBool(int powerUpIndex, bool newValue)
  {
    if (MatchmakingSystem.IsJoiningClient) { return; }

    switch (powerUpIndex)
    {
      case 0:
        canBridge.Value = newValue;
        break;
      case 1:
        canBomb.Value = newValue;
        break;
      case 2:
        canFling.Value = newValue;
        break;
    }

    // The event is raised even for an unknown index. A joining client never reaches this line
    // because of the early return.
    PowerUpStateChanged?.Invoke(index, powerUpIndex, newValue);
  }


  private void SetScoreStreak(int scoringMoveType)
  {
    switch (scoringMoveType)
    {
      case 0:
        // The first scorer becomes LastScorer at once, so the reset branch below is skipped.
        if (!LastScorer)
        {
          LastScorer = this;
        }

        // A score by a different player breaks the previous holder's streak. For example, if Cross
        // has 3 and Circle scores, Cross drops to 0 and Circle goes up by 1.
        if (LastScorer != this)
        {
          LastScorer.ScoreStreak.Value = 0;
          LastScorer.scoreStreakText.text = scoreStreakLabel + LastScorer.ScoreStreak.Value;
        }

        LastScorer = this;
        ScoreStreak.Value += 1;
        scoreStreakText.text = scoreStreakLabel + ScoreStreak.Value;
        break;
      case 1:
        if (!LastBlocker)
        {
          LastBlocker = this;
        }

        if (LastBlocker != this)
        {
          LastBlocker.BlockStreak.Value = 0;
          LastBlocker.blockStreakText.text = blockStreakLabel + LastBlocker.BlockStreak.Value;
        }

        LastBlocker = this;
        BlockStreak.Value += 1;
        blockStreakText.text = blockStreakLabel + BlockStreak.Value;
        break;
      case 2:
        break;
    }
  }


  // The old and new score params are required for OnValueChanged() to be properly invoked
  public void ScoreChanged(int oldScore, int newScore)
  {
    RefreshScoreText();
  }

  private void ScoreStreakChanged(int oldStreak, int newStreak)
  {
    scoreStreakText.text = scoreStreakLabel + newStreak;
  }


  private void BlockStreakChanged(int oldStreak, int newStreak)
  {
    blockStreakText.text = blockStreakLabel + newStreak;
  }
  

  private void RefreshScoreText()
  {
    scoreText.text = Score.Value.ToString();
  }


  private void RefreshScoreStreakTexts()
  {
    scoreStreakText.text = scoreStreakLabel + ScoreStreak.Value;
    blockStreakText.text = blockStreakLabel + BlockStreak.Value;
  }


  [ClientRpc]
  private void PlayScoringLineSoundClientRpc(int scoringMoveType, float volume)
  {
    AudioClip scoringLineSound = null;

    switch (scoringMoveType)
    {
      case 0:
        scoringLineSound = scoringLineCreated;
        break;
      case 1:
        scoringLineSound = scoringLineBlocked;
        break;
      // Unknown move types fall back to the line-created sound.
      default:
        scoringLineSound = scoringLineCreated;
        break;
    }

    PlayScoringLineSoundLocal(scoringLineSound, volume);
  }
}
