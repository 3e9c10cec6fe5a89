/*
 * Requires implementers to expose a UI slider, a TextMeshPro text label and a suffix string.
 */
using TMPro;
using UnityEngine.UI;

namespace MutatorNamespace
{
    public interface IMutatorSlider
    {
        Slider Slider { get; set; }
        TextMeshProUGUI SliderText { get; set; }
        string SliderTextSuffix { get; set; }
    }
}
