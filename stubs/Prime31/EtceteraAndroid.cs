// Stand-in for Prime31 Etcetera's EtceteraAndroid (native Android dialogs, web view, review page); records what the game shows, shows nothing.
using System.Collections.Generic;

/// <summary>What the game asked the native side to show (an entry of EtceteraAndroid.StandInDialogs).</summary>
public class EtceteraAndroidStandInDialog
{
	public string Kind;             // "alert", "progress", "webview", "review"
	public string Title;
	public string Message;          // for "webview" and "review": the URL or nothing
	public List<string> Buttons = new List<string>();
	public bool Answered;           // an alert that was pressed or cancelled, a progress dialog that was hidden
}

public class EtceteraAndroid
{
	// Host/test API (not Prime31's): every alert, progress dialog, web view and review request the game showed, in order.
	public static readonly List<EtceteraAndroidStandInDialog> StandInDialogs = new List<EtceteraAndroidStandInDialog>();

	// Host/test API: the theme last set by setAlertDialogTheme.
	public static int StandInAlertDialogTheme { get; private set; }

	// Host/test API: the latest alert not yet answered, or null.
	public static EtceteraAndroidStandInDialog StandInOpenAlert
	{
		get
		{
			for (int i = StandInDialogs.Count - 1; i >= 0; i--)
			{
				EtceteraAndroidStandInDialog dialog = StandInDialogs[i];
				if (dialog.Kind == "alert" && !dialog.Answered)
				{
					return dialog;
				}
			}
			return null;
		}
	}

	// Host/test API: whether a progress dialog is showing.
	public static bool StandInProgressDialogShowing
	{
		get
		{
			for (int i = StandInDialogs.Count - 1; i >= 0; i--)
			{
				if (StandInDialogs[i].Kind == "progress")
				{
					return !StandInDialogs[i].Answered;
				}
			}
			return false;
		}
	}

	// Host/test API: presses a button of the open alert as a player would; raises alertButtonClickedEvent with the button's text.
	// Returns false if no alert is open or it has no such button.
	public static bool StandInPressAlertButton(string buttonText)
	{
		EtceteraAndroidStandInDialog alert = StandInOpenAlert;
		if (alert == null || !alert.Buttons.Contains(buttonText))
		{
			return false;
		}
		alert.Answered = true;
		EtceteraAndroidManager.RaiseAlertButtonClicked(buttonText);
		return true;
	}

	// Host/test API: backs out of the open alert as a player would; raises alertCancelledEvent. Returns false if no alert is open.
	public static bool StandInCancelAlert()
	{
		EtceteraAndroidStandInDialog alert = StandInOpenAlert;
		if (alert == null)
		{
			return false;
		}
		alert.Answered = true;
		EtceteraAndroidManager.RaiseAlertCancelled();
		return true;
	}

	// Host/test API: forgets everything recorded.
	public static void StandInReset()
	{
		StandInDialogs.Clear();
		StandInAlertDialogTheme = 0;
	}

	public static void showAlert(string title, string message, string positiveButton)
	{
		showAlert(title, message, positiveButton, string.Empty);
	}

	public static void showAlert(string title, string message, string positiveButton, string negativeButton)
	{
		EtceteraAndroidStandInDialog alert = Record("alert", title, message);
		alert.Buttons.Add(positiveButton);
		if (!string.IsNullOrEmpty(negativeButton))
		{
			alert.Buttons.Add(negativeButton);
		}
	}

	public static void setAlertDialogTheme(int theme)
	{
		StandInAlertDialogTheme = theme;
	}

	public static void showProgressDialog(string title, string message)
	{
		hideProgressDialog();
		Record("progress", title, message);
	}

	public static void hideProgressDialog()
	{
		foreach (EtceteraAndroidStandInDialog dialog in StandInDialogs)
		{
			if (dialog.Kind == "progress")
			{
				dialog.Answered = true;
			}
		}
	}

	public static void showWebView(string url)
	{
		Record("webview", string.Empty, url);
	}

	public static void openReviewPageInPlayStore(bool isAmazonAppStore)
	{
		Record("review", string.Empty, string.Empty);
	}

	// No local notification is ever pending, so notificationReceivedEvent is not raised.
	public static void checkForNotifications()
	{
	}

	private static EtceteraAndroidStandInDialog Record(string kind, string title, string message)
	{
		EtceteraAndroidStandInDialog dialog = new EtceteraAndroidStandInDialog();
		dialog.Kind = kind;
		dialog.Title = title;
		dialog.Message = message;
		StandInDialogs.Add(dialog);
		return dialog;
	}
}
