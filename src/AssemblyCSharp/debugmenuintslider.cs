/*
 * Shows a debug menu item's int on a slider with a text label. Slider changes are written back to
 * the item only after SetupComponent has finished.
 */
using leash.core.debug;
using UnityEngine;

public class debugmenuintslider : debugmenucomponent
{
    public UnityEngine.UI.Slider Slider;
    public TMPro.TextMeshProUGUI SliderValueLabel;

    private bool m_SetupComplete;

    public override void SetupComponent()
    {
        base.SetupComponent();
        // The maximum is set before the value so that a value above the slider's old maximum isn't
        // clamped.
        Slider.maxValue = oItem.MaxIntValue;
        Slider.value = oItem.GetInt();
        UpdateSliderValueText();

        m_SetupComplete = true;
    }

    private void UpdateSliderValueText()
    {
        SliderValueLabel.text = oItem.GetInt().ToString();
    }

    private void OnSliderChange(float val)
    {
        // Ignores any change that arrives before setup completes, such as one raised while
        // SetupComponent assigns Slider.value, so the item isn't written during initialization.
        if (!m_SetupComplete)
        {
            return;
        }

        oItem.UpdateIntValue(val);
        UpdateSliderValueText();
    }

    public void OnSliderChange()
    {
        OnSliderChange(Slider.value);
    }

}
