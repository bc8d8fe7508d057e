/*
 * Generic dialog with a title, a body and as many choice buttons as the prefab's choice box holds.
 * Init fills the texts and pairs each ButtonOption with a button in child order. Input is ignored
 * until the in-animation completes, and DoCloseBehavior lets a close through only once after that.
 */
using System;
using leash.core.localization.ui;
using leash.game.ui;
using leash.core.localization;
using leash.game.localization;
using UnityEngine;
using UnityEngine.UI;

public class ScreenDialog : UILeashDialog
{
    /// <summary>
    /// Pairs the localization key for a button label with an optional callback that runs when that
    /// button is chosen.
    /// </summary>
    public class ButtonOption
    {
        public Action m_Action;
        public string m_ButtonOption;
    }

    public TMPro_LocalizedLabel m_DialogTitle = null;
    public TMPro_LocalizedLabel m_DialogText = null;
    public GameObject m_DialogChoiceBox = null;
    public GameObject m_CancelButton = null;

    /// <summary>
    /// Blocks both choices and closing until the dialog has finished animating in.
    /// </summary>
    private bool m_ButtonsEnabled = false;
    ButtonOption[] m_ButtonOptions;

    protected ScreenDialog()
        : base("ScreenDialog")
    {

    }

    public override void OnAnimationInComplete()
    {
        base.OnAnimationInComplete();
        m_ButtonsEnabled = true;
    }

    public override void OnAnimationOutBegin()
    {
        PlaySFX(m_AnimateOutBeginSFX);
    }

    public void Init(string dialog_title, string dialog_text, params ButtonOption[] options)
    {
        m_DialogTitle.text = dialog_title;
        m_DialogText.text = dialog_text;

        // Includes inactive buttons, so buttons hidden by an earlier Init can be reused.
        Button[] buttons = m_DialogChoiceBox.GetComponentsInChildren<Button>(true);
        m_ButtonOptions = options;

        int totalButtons;
        // Only min(options, buttons) are filled: with two options and three buttons, buttons 0 and
        // 1 show and the next loop hides button 2; extra options get no button.
        for(totalButtons = 0; totalButtons < options.Length && totalButtons < buttons.Length; ++totalButtons)
        {
            buttons[totalButtons].gameObject.SetActive(true);
            TMPro_LocalizedLabel[] buttonText = buttons[totalButtons].gameObject.GetComponentsInChildren<TMPro_LocalizedLabel>(true);
            if (buttonText.Length > 0)
            {
                // Uses the label's own table name, so the key resolves in whatever table the
                // prefab assigned.
                buttonText[0].LocalizedString = PetsLocalization.CreateLocString(buttonText[0].TableName, options[totalButtons].m_ButtonOption);
            }
        }

        for(; totalButtons < buttons.Length; ++totalButtons)
        {
            buttons[totalButtons].gameObject.SetActive(false);
        }
    }

    public override bool DoCloseBehavior()
    {
		// Returns true once and then disables the buttons, so a repeated close, or a choice made
		// during the close, is ignored.
		if (m_ButtonsEnabled) 
		{
			m_ButtonsEnabled = false;
			return true;
		}
        return false;
    }

    /// <summary>
    /// nChoice is the index into the option array passed to Init.
    /// </summary>
    public void DoDialogChoice(int nChoice)
    {
        if (m_ButtonsEnabled)
        {
			if (m_ButtonOptions [nChoice].m_Action != null) {
				m_ButtonOptions [nChoice].m_Action.Invoke ();
			}
        }
    }

    public void SetCancelButtonActive(bool isActive)
    {
        if (m_CancelButton != null)
        {
           m_CancelButton.SetActive(isActive);
        }
    }
}
