/*
 * Keeps a Weak or Strong gravity setting chosen by a UI slider and shows the chosen name on the
 * slider's label. Other code reads it through GravityStrength. Reset, turn end, enable and disable
 * only call the base class.
 */
using UnityEngine;
using MutatorNamespace;
using UnityEngine.UI;
using TMPro;
using Unity.Netcode;

public class GravityMutator : Mutator, IMutatorSlider
{
    public enum GravityStrengths
    {
        Weak,
        Strong
    }

    public GravityStrengths GravityStrength { get; private set; } = GravityStrengths.Weak;

    [SerializeField]
    Slider gravityStrengthSlider = null;
    TextMeshProUGUI sliderText = null;
    string sliderTextSuffix = "";

    public Slider Slider { get => gravityStrengthSlider; set { } }
    public TextMeshProUGUI SliderText { get => sliderText; set { } }
    public string SliderTextSuffix { get => sliderTextSuffix; set { } }

    public override void ResetMutator()
    {

    }

    public override void OnTurnEnd()
    {

    }

    public override void Enable()
    {
        base.Enable();
    }

    public override void Disable()
    {
        base.Disable();
    }

    /// <summary>
    /// Sets the gravity strength according to the state of the slider UI.
    /// </summary>
    public void SetGravityStrength()
    {
        // The slider value is truncated to an int: 0 selects Weak, 1 selects Strong, and any other
        // value, such as 2, falls back to Weak.
        switch ((int)gravityStrengthSlider.value)
        {
            case (int)GravityStrengths.Weak:
                GravityStrength = GravityStrengths.Weak;
                break;
            case (int)GravityStrengths.Strong:
                GravityStrength = GravityStrengths.Strong;
                break;
            default:
                GravityStrength = GravityStrengths.Weak;
                break;
        }

        OnUseEvent?.Invoke(0);
        // The label shows the enum name followed by the suffix, which is empty here, so it reads
        // "Strong".
        sliderText.text = GravityStrength + sliderTextSuffix;
    }

    protected override void Awake()
    {
        base.Awake();

        sliderText = gravityStrengthSlider.transform.parent.GetComponentInChildren<TextMeshProUGUI>();
        // Shows the starting value, Weak, until SetGravityStrength is first called.
        sliderText.text = GravityStrength + sliderTextSuffix;
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();
    }
}
