/*
 * Shows a debug menu item's float on a slider with a two-decimal label. Slider changes pass the
 * slider's raw value to the item and then refresh the label.
 */
using leash.core.debug;
using UnityEngine;

public class debugmenufloatslider : debugmenucomponent
{
    public UnityEngine.UI.Slider Slider;
    public TMPro.TextMeshProUGUI SliderValueLabel;
    
    public override void SetupComponent()
    {
        base.SetupComponent();
        // Maps the value into 0–1: with min 0, max 10 and value 2.5 the slider gets 0.25. If min
        // equals max the float division yields NaN or infinity.
        Slider.value = (oItem.GetFloat() - oItem.MinFloatValue) / (oItem.MaxFloatValue - oItem.MinFloatValue);
        UpdateSliderValueText();
    }

    private void UpdateSliderValueText()
    {
        SliderValueLabel.text = oItem.GetFloat().ToString("0.00");
    }

    private void OnSliderChange(float val)
    {
        oItem.UpdateFloatValue(val);
        UpdateSliderValueText();
    }

    public void OnSliderChange()
    {
        OnSliderChange(Slider.value);
    }
}
