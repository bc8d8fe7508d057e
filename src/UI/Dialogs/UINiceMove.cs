/*
 * Shows a brief message as either an image or localized text. After m_DisplayTime seconds it
 * raises WinFlowControlEndEvent and destroys its own object.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using System.Collections;

using leash.core.localization.ui;
using leash.game.winflowcontrol;
using leash.core.logging;
using leash.core.subsystems;
using Assets.Pets.Scripts;
using leash.core.behaviour;
using leash.core.localization;

public class UINiceMove : BaseBehaviour
{
    public Image m_Image;
    public TMPro_LocalizedLabel m_MessageText;
    public GameObject m_MessageTextParent = null;
    public float m_DisplayTime = 2.0f;

    private UINiceMove() : base(LogGroups.UI, "UINiceMove")
    {
    }

    public void SetMessageAsImage(Sprite image)
    {
        m_Image.sprite = image;

        StartCoroutine(HideMessage());
    }

    public void SetMessageAsLocString(leash.core.localization.LocString locString)
    {
        m_MessageText.LocalizedString = locString;

        StartCoroutine(HideMessage());
    }

    IEnumerator HideMessage()
    {
        // The message stays for m_DisplayTime seconds, 2 by default, before the end event is
        // raised.
        yield return new WaitForSeconds(m_DisplayTime);

        ZEventSystem.Raise(new WinFlowControlEndEvent());

        Destroy(gameObject);
    }
}
