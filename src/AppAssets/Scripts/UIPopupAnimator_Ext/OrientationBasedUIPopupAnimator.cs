/*
 * Picks the popup's Animation component from the screen orientation at call time: the landscape
 * animator for landscape orientations, the portrait one for anything else.
 */
using UnityEngine;

public class OrientationBasedUIPopupAnimator : UIPopupAnimator
{
    public Animation m_PortraitAnimator = null;
    public Animation m_LandscapeAnimator = null;

    public override Animation GetAnimationComponent()
    {
        ScreenOrientation orientation = Screen.orientation;
        if (AIUtils.IsLandscape(orientation))
        {
            return m_LandscapeAnimator;
        }
        else
        {
            return m_PortraitAnimator;
        }
    }
}
