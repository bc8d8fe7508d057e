/*
 * Switches this object between an idle and a selected look by playing the matching animation clip
 * and swapping which of the two effect objects is active. Once PieceTriggered has run, every later
 * PieceSelected call is treated as selected. Repeating the current state does nothing.
 */
using UnityEngine;

public class BoilingPot : MonoBehaviour {
    public string m_Idle;
    public string m_SelectedAnim;
    public GameObject fxIdle;
    public GameObject fxActive;
    
    bool? m_bSelected = null;
    bool m_bTriggered = false;
    void PieceSelected(bool bSelected)
    {
        bSelected = bSelected || m_bTriggered;
        if (m_bSelected.HasValue && (m_bSelected.Value==bSelected))
            return;
        m_bSelected = bSelected;
        if(bSelected)
        {
            GetComponent<Animation>().Play(m_SelectedAnim);
        }
        else
        {
            GetComponent<Animation>().Play(m_Idle);
        }
        fxActive.SetActive(bSelected);
        fxIdle.SetActive(!bSelected);
    }

    void PieceTriggered()
    {
        m_bTriggered = true;
    }

}
