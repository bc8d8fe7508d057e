/*
 * Confirmation dialog that shows a title and description and reports the user's choice through a
 * stored callback. ShowConfirmationDialogEvent carries those three values. UIConnectorUpdateEvent
 * carries no data.
 */
using leash.game.ui;
using UnityEngine;

public class UIConfirmationDialog : UILeashDialog
{
	public GameObject m_Title;
	public GameObject m_Description;
	private DialogDoneCallback m_Callback;

	public void Init( string title, string description , DialogDoneCallback callback )
    {
        m_Callback = callback;
        UIGlobal.setLabelTextSafe(m_Title, title);
        UIGlobal.setLabelTextSafe(m_Description, description);
    }

	/// <summary>
	/// Init must run first, because the callback is invoked without a null check and before the
	/// dialog closes.
	/// </summary>
	public void OnConfirmationButtonClicked(bool accepted )
	{
		m_Callback ( accepted );
		CancelDialog();
	}

	public delegate void DialogDoneCallback( bool accepted );	
}

public class ShowConfirmationDialogEvent : ZGameEvent
{
    public ShowConfirmationDialogEvent(string title, string description , UIConfirmationDialog.DialogDoneCallback callback)
    {
        TitleText = title;
		DescriptionText = description;
		Callback = callback;

    }

	public UIConfirmationDialog.DialogDoneCallback Callback { get; private set; }

    public string TitleText { get; private set; }

    public string DescriptionText { get; private set; }
}

public  class UIConnectorUpdateEvent : ZGameEvent
{
    public UIConnectorUpdateEvent()
    {

    }
}
