/*
 * Keeps the sound-effect volume in the static SFXVolume, a 0 to 1 value readable anywhere, while
 * the slider shows it on a 0 to 100 scale. The value is loaded from PlayerPrefs in Awake and saved
 * when the menu closes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OptionsMenu : Menu
{
    [SerializeField]
    [Tooltip("The slider that controls the volume for the game's sound effects.")]
    private Slider sfxVolumeSlider = null;
    [SerializeField]
    [Tooltip("The text that shows the value of the SFX slider.")]
    private TextMeshProUGUI sfxVolumeText = null;

    public static float SFXVolume { get; set; } = 1.0f;

    private const string sfxVolumeKey = "SFX Volume";

    public override void Close()
    {
        // Saved before base.Close, which may return early, so the value is stored on every call.
        PlayerPrefs.SetFloat(sfxVolumeKey, SFXVolume);

        base.Close();
    }

    public void LoadSettings()
    {
        if (PlayerPrefs.HasKey(sfxVolumeKey))
        {
            SFXVolume = PlayerPrefs.GetFloat(sfxVolumeKey);
        }
    }

    public void SFXVolumeChanged()
    {
        // A slider value of 75 gives an SFXVolume of 0.75.
        SFXVolume = 0.01f * sfxVolumeSlider.value;
        sfxVolumeText.text = sfxVolumeSlider.value.ToString();
    }

    protected override void Awake() {
        LoadSettings();
    }
    protected override void Start()
    {
        base.Start();

        sfxVolumeSlider.value = 100.0f * SFXVolume;
        sfxVolumeText.text = (100.0f * SFXVolume).ToString();
    }
}
