/*
 * Rate-the-app dialog with an optional feedback form. The positive path opens the store review
 * page and records that the app was reviewed at this bundle version. The feedback path checks the
 * email, builds a UserFeedbackDTO from account, device and progress data, posts it as protobuf,
 * and then also opens the review page. Cancelling logs the choice and shows a two-button reminder
 * whose "no" option records the declined version.
 */
using UnityEngine;
using leash.core.network;
using System;
using leash.core.facebook;
using leash.core.subsystems;
using leash.game.ui;
using leash.game.progress;
using leash.game.localization;
using leash.core.platform.billing;
using System.Text.RegularExpressions;
using UnityEngine.UI;
using com.ea.pets.model;
using com.ea.pets.model.proto;
using System.IO;
using leash.core.logging;


public class PleaseRate : UILeashDialog
{

    protected PleaseRate()
    : base("PleaseRate")
    {
    }

    /// <summary>
    /// Shared by every instance; used only to encode the feedback body.
    /// </summary>
    private static Serializer s_Serializer = new Serializer();
    /// <summary>
    /// SaveFeedback fills {0} with the session's user id.
    /// </summary>
    public const string kUserFeedbackEndpoint = "/pets/userfeedback/{0}";

    public InputField m_Message;
    public InputField m_Email;

    void Awake()
    {
        // The prompts go into the field text itself rather than a placeholder, so they stay until
        // the player edits them.
        if(m_Message != null)
        {
            m_Message.text = PetsLocalization.Get("strings", "#ShareCommentsPrompt");
        }

        if (m_Email != null)
        {
            m_Email.text = PetsLocalization.Get("strings", "#EnterEmailAddress");
        }

    }

    public bool ValidateEmail()
    {
        string theEmail = m_Email.text.Trim();
        // The address is optional: a blank or whitespace-only field passes.
        if (string.IsNullOrEmpty(theEmail))
        {
            return true;
        }

        // Case-insensitive match that accepts a quoted or plain local part, followed by either a
        // bracketed dotted-number address or a dotted host name.
        bool bResult = Regex.IsMatch(theEmail, @"^(?(\"")(\"".+?(?<!\\)\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
        @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$", RegexOptions.IgnoreCase);
        if (!bResult)
        {
            // Turning the field red is the only failure feedback; this expects an Image on the
            // field's object.
            Image img = m_Email.gameObject.GetComponent<Image>();
            img.color = Color.red;
        }

        return bResult;
    }

    public override void CancelDialog()
    {
        AnalyticsService.LogEvent_UI_Interaction("In-Game Dialog", "Rate My App Prompts", "No thanks");
        base.CancelDialog();
        // The reminder popup is shown only after the base cancel has run.
        ShowRateAppReminderPopup();
    }

    public void ValidateAndSaveComments()
    {
        // With an invalid email the dialog stays open and nothing is sent.
        if (ValidateEmail()) 
        {
            UserFeedbackDTO feedback = new UserFeedbackDTO();

            string snName = string.Empty;
            string snID = string.Empty;

            User fbUser = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>().LoggedInUser;
            // Identity is the Facebook id when logged in, otherwise the device id under the
            // "Synergy" label.
            if (fbUser != null)
            {
                snName = "Facebook";
                snID = fbUser.Id;
            }
            else
            {
                snName = "Synergy";
                snID = zApplication.deviceID;
            }
            feedback.SocialNetwork = snName;
            feedback.UserId = snID;
            feedback.GameVersion = zApplication.GetPublicVersion();

            feedback.Message = m_Message.text;
            feedback.UserEmail = m_Email.text;

            feedback.OS = SystemInfo.operatingSystem;
            feedback.DeviceManufacturer = SystemInfo.deviceModel;

            feedback.PixelHeight = Camera.main.pixelHeight;

            IPetsLocalization localization = SubsystemContainerSingleton<GameSystems>.Get<IPetsLocalization>();
            // Language stays unset when no localization subsystem is registered.
            if (localization != null)
            {
                feedback.Language = localization.CurrentLanguage.Name;
            }

            IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
            LevelRuntime currentLevel = playerProgress.GetFurthestUnlockedLevel();
            // Reports the furthest unlocked level, not the level currently being played.
            feedback.Level = currentLevel.OverallLevelIndex.ToString();

            feedback.CoinBalance = zFriendFlixUser.coins();
            feedback.Spender = zFriendFlixUser.isSpender();
            SaveFeedback(feedback);
            // A valid submission also opens the review page, and PleaseRateNeedsWork logs the
            // "Needs Work" analytics choice.
            PleaseRateNeedsWork();
        }
    }

    public void ShowRateAppReminderPopup()
    {
        GameObject rar_popup = UIPopupManager.Instance.CreateHighPriorityPopup(UIDialogType.SmallTwoButtonDialog);
        ScreenDialog rar_dialog = rar_popup.GetComponent<ScreenDialog>();
        string rar_title = PetsLocalization.Get("strings", "#RateAppReminderTitle");
        string rar_body = PetsLocalization.Get("strings", "#RateAppReminderText");
        ScreenDialog.ButtonOption rar_option1 = new ScreenDialog.ButtonOption();
        rar_option1.m_ButtonOption = "#PromptNotify_No";
        // Only the "no" option carries an action; the "yes" option's action stays null, and
        // ScreenDialog skips null actions, so choosing it runs nothing here.
        rar_option1.m_Action = () =>
        {
            // * 'no thanks' option. Update the 'last declined' field with current version number.
            zCurrentUser.instance.setString("LastDeclinedReviewAppVersion", RenrobexPlugin.Instance.getBundleVersion(), UserDataStore.LocalAndServer);
            zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Declined Review App");
        };
        ScreenDialog.ButtonOption rar_option2 = new ScreenDialog.ButtonOption();
        rar_option2.m_ButtonOption = "#PromptNotify_Yes";
        rar_dialog.Init(rar_title, rar_body, new ScreenDialog.ButtonOption[] { rar_option1, rar_option2 });
    }

    public void PleaseRateSure()
    {

        zSocial.instance.openReviewPage();
        // The flag and the version are written locally and to the server, then persisted in one
        // save call.
        zCurrentUser.instance.setBool("HasReviewedApp", true, UserDataStore.LocalAndServer);
        zCurrentUser.instance.setString("LastReviewedAppVersion", RenrobexPlugin.Instance.getBundleVersion(), UserDataStore.LocalAndServer);
        zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Rated App");

        AnalyticsService.LogEvent_UI_Interaction("In-Game Dialog", "Rate My App Prompts", "Fun Game!");
    }

    public void PleaseRateNeedsWork()
    {
        zSocial.instance.openReviewPage();
        AnalyticsService.LogEvent_UI_Interaction("In-Game Dialog", "Rate My App Prompts", "Needs Work");
    }

    public void SaveFeedback(UserFeedbackDTO userFeedback)
    {
        UserSession session = Authentication.Session;
        if (session != null)
        {
            // The whole DTO is serialized into memory and sent as a single protobuf POST body.
            MemoryStream stream = new MemoryStream();
            s_Serializer.Serialize(stream, userFeedback);

            var uri = Singleton<GAEHelper>.Instance.CreateUri(kUserFeedbackEndpoint, session.UserID);

            HTTPRequest request = new HTTPRequest(uri)
               .WithPostMethod()
               .WithUser(session.UserID)
               .WithSessionKey(session.SessionID)
               .WithContentType("application/x-protobuf")
               .WithData(stream.ToArray(), "application/x-protobuf");
            // This method does not look at the outcome of the request.
            request.Send();
        }
        else
        {
            // Without a session the feedback is dropped after logging.
            Log.Error("SaveFeedback", "unable to save user feedback, no session");
        }
    }

}
