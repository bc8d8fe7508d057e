/*
 * A map gate that, when clicked while not faded and while map nodes are clickable, queues an OK
 * popup initialised with its title and description keys. SetAlpha fades all of its child images
 * and records whether the gate counts as faded.
 */
using UnityEngine;
using UnityEngine.UI;

using leash.game;
using leash.game.ui;

public class ContentEndGate : MonoBehaviour
{
    public string TitleKey;
    public string DescriptionKey;
    private bool m_Faded = false;

    public void OnClick()
    {
        // A faded gate ignores clicks, and both keys must be non-null before any popup is made.
        if(!m_Faded && TitleKey != null && DescriptionKey != null)
        {
            SagaMap MapUI = SagaMap.Get;
            if(Singleton<UIPopupManager>.Instance != null && MapUI != null && MapUI.GetNodesClickable())
            {
                GameObject CoinsPopup = Singleton<UIPopupManager>.Instance.CreateAndQueuePopup(UIDialogType.OKPopup);
                if(CoinsPopup != null)
                {
                    UISystemDialog DialogBox = CoinsPopup.GetComponent<UISystemDialog>();
                    if(DialogBox != null)
                    {
                        DialogBox.Init(this.TitleKey, this.DescriptionKey);
                    }
                }
            }
        }
    }

    public void SetAlpha(float alpha)
    {
        Image[] Images = this.GetComponentsInChildren<Image>();
        for (int i = 0; i != Images.Length; ++i)
            if (Images[i] != null)
            {
                Color ImageCol = Images[i].color;
                ImageCol.a = alpha;
                Images[i].color = ImageCol;
            }
        // Any alpha below 1, such as 0.99, marks the gate as faded and disables OnClick until the
        // alpha is set back to 1 or more.
        if(alpha < 1.0f)
        {
            m_Faded = true;
        }
        else
        {
            m_Faded = false;
        }
    }
}
