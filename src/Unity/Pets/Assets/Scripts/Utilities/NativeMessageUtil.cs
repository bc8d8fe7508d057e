/*
 * Opens the device's native email or SMS composer, filled with localized invite text plus a fixed
 * invite link, and shows a localized OK popup when the composer cannot be opened. Before the text
 * reaches the plugin, both paths replace the literal backslash-n sequence in localized strings
 * with real line breaks. The error dialog's text keys are built from the channel name and the
 * platform.
 */
using UnityEngine;

using leash.game.ui;
using leash.core.logging;
using leash.game.localization;

namespace leash.game.util
{
    public static class NativeMessageUtil
    {
        /// <summary>
        /// The mail link carries an HTML line break and anchor, while the SMS link below is plain
        /// text.
        /// </summary>
        private const string kEmailLink = "<br> <a href=\"http://invite.example/email\">http://invite.example/email</a>";
        private const string kSMSLink = "http://invite.example/sms";

        private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Util, "NativeMessageUtil");

        public static void ComposeMail()
        {
            s_Log.Info("ComposeMail", "Attempting to show native mail composer.");

            string subject = GetUnescapedLocText("#Email_Subject");
            string body = PetsLocalization.Get("strings", "#SMS_Email_Invite") + kEmailLink;

            // Make sure the line breaks are unescaped properly.
            body = body.Replace(@"\n", "\n");

            // A false return means the plugin could not show the composer; only then is the error
            // popup raised.
            bool couldComposeMail = RenrobexPlugin.Instance.ShowEmailInvite(subject, body);

            if (!couldComposeMail)
            {
                s_Log.Info("ComposeMail", "Unable to show the native mail composer.");
                ShowErrorDialog("Email");
            }
        }

        public static void ComposeSMS()
        {
            s_Log.Info("ComposeSMS", "Attempting to show native sms composer.");

            // The '\n' char added here is already a real newline; the Replace only affects escaped
            // sequences inside the localized text.
            string body = PetsLocalization.Get("strings", "#SMS_Email_Invite") + '\n' + kSMSLink;
            body = body.Replace(@"\n", "\n");

            bool couldComposeSMS = RenrobexPlugin.Instance.ShowSMSInvite(body);

            if (!couldComposeSMS)
            {
                s_Log.Info("ComposeSMS", "Unable to show the native sms composer");
                ShowErrorDialog("SMS");
            }
        }

        private static void ShowErrorDialog(string methodName)
        {
            // Any platform other than Android, the editor included, uses the IOS text. For
            // example, a failed SMS on Android looks up #SMS_ErrorTitle and #SMS_ErrorAndroidDesc.
            string platform = (Application.platform != RuntimePlatform.Android) ? "IOS" : "Android";

            string errorTitleKey = string.Format("#{0}_ErrorTitle", methodName);
            string errorDescKey = string.Format("#{0}_Error{1}Desc", methodName, platform);

            // Only the title and description are set here; no handler is attached, so the popup
            // only informs the player.
            GameObject dialogObj = Singleton<UIPopupManager>.Instance.CreateHighPriorityPopup(UIDialogType.OKPopup);
            UISystemDialog dialog = dialogObj.GetComponent<UISystemDialog>();

            dialog.m_Title.LocalizedString = PetsLocalization.CreateLocString("strings", errorTitleKey);
            dialog.m_Description.LocalizedString = PetsLocalization.CreateLocString("strings", errorDescKey);
        }

        private static string GetUnescapedLocText(string key)
        {
            string text = PetsLocalization.Get("strings", key);

            // Unescape the new lines manually.
            return text.Replace(@"\n", "\n");
        }
    }
}
