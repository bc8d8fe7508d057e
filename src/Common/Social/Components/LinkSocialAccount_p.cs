/*
 * Links the player's external social-service account to the signed-in game user and reports the
 * outcome through one stored callback. LinkAccount saves the service and callback in static fields
 * and asks the service for an external auth code. On success, MakeAndSendRequest adds a local
 * identity to the session and POSTs it to the server. LinkAccountCallback then either fills in the
 * server's ids, or on a 409 conflict reads the other user's id and relinks, asking the player
 * first when local progress exists. Because all state is static, a second LinkAccount call before
 * the first finishes replaces the service and callback that every later step reads.
 */
using System;
using System.Collections;
using UnityEngine;
using leash.core.facebook;
using leash.core.logging;
using leash.core.network;
using leash.core.socialservices;
using leash.core.subsystems;
using leash.game.localization;
using leash.game.progress;
using leash.game.ui;

/// <summary>
/// Result handed to the completion callback; the only constructor here leaves ExistingLink false.
/// </summary>
public struct LinkSocialAccountResult
{
    public bool Success;
    public bool ExistingLink;

    public LinkSocialAccountResult(bool success)
    {
        Success = success;
        ExistingLink = false;
    }
}

public static class LinkSocialAccount
{
  /// <summary>
  /// The {0} placeholder takes session.UserID, so user 42 posts to "/rest/user/42/identity".
  /// </summary>
  public const string kLinkSocialAccountEndpoint = "/rest/user/{0}/identity";
  /// <summary>
  /// Localization keys for the conflict popup; the body string is formatted with the localized
  /// service name.
  /// </summary>
  private const string kAccountAlreadyLinkedHeaderKey = "#Account_Already_Linked_Header";
  private const string kAccountAlreadyLinkedBodyKey = "#Account_Already_Linked_Body";
  /// <summary>
  /// These three fields carry one link attempt across the asynchronous steps; later handlers read
  /// them rather than taking parameters.
  /// </summary>
  private static LinkSocialAccountCallback s_CompleteCallback;
  private static ISocialService s_SocialService;
  private static string s_conflictUserId;

    public static bool m_IsIncentivizedLogin = false;
    public static bool m_IsQuestIncentivizedLogin = false;

  private static LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Service, "LinkSocialAccount");

  private static LogEmitter Log { get { return s_LogEmitter; } }

  public static void LinkAccount(ISocialService socialService, LinkSocialAccountCallback callback)
  {
    // Stored before requesting the code so OnExternalAuthReceived and everything after it can
    // reach the service and callback.
    s_CompleteCallback = callback;
    s_SocialService = socialService;
    try
    {
      socialService.GetExternalAuthCode(OnExternalAuthReceived);
    }
    catch (Exception e)
    {
      // The exception is logged and not rethrown, and the stored callback is not invoked on this
      // path.
      Log.Error("LinkAccount", "Error encoutered while fetching external auth code. {0}", e);
    }
  }

  /// <summary>
  /// Convert from the social type to the identity type.
  /// </summary>
  public static IdentityType ToIdentityType(SocialServices type)
  {
    // SYNERGY has no identity mapping and throws; any service not listed maps to anonymous.
    switch (type)
    {
      case SocialServices.FACEBOOK:
        return IdentityType.facebook;
      case SocialServices.GAMECENTER:
        return IdentityType.gamecenter;
      case SocialServices.GOOGLEPLAY:
        return IdentityType.googleplay;
      case SocialServices.SYNERGY:
        throw new ApplicationException("Cannot map social service enumeration SYNERGY to an IdentityType");
      default:
        return IdentityType.anonymous;
    }
  }

  private static void OnExternalAuthReceived(bool success)
  {
    if (success)
    {
      MakeAndSendRequest();
    }
    else
    {
      Log.Warning("OnExternalAuthReceived", "Did not receive external auth code successfully");
      InvokeCallback(false);
    }
  }

  private static void MakeAndSendRequest()
  {
    // Get the user - if null, nothing to do
    UserSession session = Authentication.Session;
    ISocialService social_service = s_SocialService;

    // An empty external id asserts and returns without sending anything.
    if (string.IsNullOrEmpty(social_service.UserID))
    {
      Log.Assert(false, "MakeAndSendRequest", "Can't link with a null social service ID!");
      return;
    }
    
    if (session != null)
    {
        // The identity is added before the server answers so LinkAccountCallback can find it by
        // type, and the failure path can remove it by external id.
        UserIdentity ui = new UserIdentity();
        ui.ExternalID = social_service.UserID;
        ui.Type = ToIdentityType(social_service.SocialServiceType);
        session.SocialIdentities.Add(ui);

        // add the ids and access token
        Hashtable ht = new Hashtable();
        // The enum name lowercased, so FACEBOOK is sent as "facebook".
        ht.Add("identityType", social_service.SocialServiceType.ToString().ToLower());
        ht.Add("externalId", social_service.UserID);
        ht.Add("credentials", social_service.ExternalAuthCode);
        string formData = ZMiniJSON.Encode(ht);

        // Posts JSON to the identity endpoint, authenticated with the session's user id and
        // session key; the reply goes to LinkAccountCallback.
        HTTPRequest req = new HTTPRequest(Singleton<GAEHelper>.Instance.CreateUri(kLinkSocialAccountEndpoint, session.UserID));
        HTTPRequest request = req
          .WithPostMethod()
          .WithUser(session.UserID)
          .WithSessionKey(session.SessionID)
          .WithContentType("application/json")
          .WithData(formData, "application/json")
          .WithCallback(LinkAccountCallback);

        request.Send();
    }
    else
    {
        Log.Warning("MakeAndSendRequest", "can not link account, no session");
        InvokeCallback(false);
    }
  }

    private static void LinkAccountCallback(HTTPResponse response)
    {
        if (response.IsSuccess)
        {
            Log.Info("LinkAccountCallback", "response SUCCESS, result: {0}", response.Result);
            Hashtable JSONResult = (Hashtable)ZMiniJSON.Decode(response.Result);
            // The server's "type" is lowercased and parsed into IdentityType, then used to find
            // the identity added in MakeAndSendRequest.
            IdentityType type = (IdentityType)Enum.Parse(typeof(IdentityType), JSONResult["type"].ToString().ToLower());
            UserIdentity ui = Authentication.Session.FindUserIdentity(type);
            // Ids pass through Convert.ToInt64 so a numeric JSON value is stored as integer text,
            // for example 12345 becomes "12345".
            ui.ID = Convert.ToInt64(JSONResult["id"]).ToString();
            ui.UserID = Convert.ToInt64(JSONResult["userId"]).ToString();
            ui.ExternalID = JSONResult["externalId"].ToString();

            // Incentivized login
            if (type == IdentityType.facebook)
            {
                // Only a Facebook link opens the incentive popup.
                GameObject obj = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>().VisiblePopupManager.CreateHighPriorityPopup(UIDialogType.FacebookIncentive);
                UIFacebookIncentivizedPopup IncentivizedPopup = obj.GetComponent<UIFacebookIncentivizedPopup>();
                Log.Assert(IncentivizedPopup != null, "LinkAccountCallback", "Cannot get UIFacebookIncentizedPopup component");
                if (IncentivizedPopup != null)
                {
                    IncentivizedPopup.Setup(true);
                }
            }

            //Quest incentize
            if(LinkSocialAccount.m_IsQuestIncentivizedLogin)
            {
                // This gate completion depends only on the quest flag, not on which service was
                // linked.
                ChapterRuntime chapterRun = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>().GetCurrentActiveViralGateChapter();
                if(chapterRun != null)
                {
                    chapterRun.CompleteGate("FB Connect");                    
                }
            }
    }
        else if (response.StatusCode == 409)
        {
            // A 409 means the external account already belongs to another user, whose id the error
            // body carries.
            Log.Warning("LinkAccountCallback", "social account is already linked to an account, will attempt re-link, result: {0}", response.Result);

            // parse error data for conflict user id
            s_conflictUserId = string.Empty;
            // The conflict id is reset first and stays empty unless error.details.conflictUserId
            // is present at every level.
            Hashtable errorResult = (Hashtable)ZMiniJSON.Decode(response.Result);
            if (errorResult != null)
            {
                Hashtable errorData = (Hashtable)errorResult["error"];
                if (errorData != null)
                {
                    Hashtable errorDetails = (Hashtable)errorData["details"];
                    if (errorDetails != null)
                    {
                        s_conflictUserId = Convert.ToInt64(errorDetails["conflictUserId"]).ToString();
                    }
                }
            }

            // With no conflict id this falls through to InvokeCallback(false), since IsSuccess is
            // false.
            if (s_conflictUserId == string.Empty)
            {
                Log.Warning("LinkAccountCallback", "something went wrong, could not find a 'conflictUserId' in Error response");
            }
            else
            {
                bool hasEarnedCoins = zCurrentUser.instance.getBool("HasEarnedCoins", false, UserDataStore.Local);
                // The last completed index is zero-based, so -1 gives 0 levels and index 2 gives
                // 3.
                int levelsCompleted = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>().GetLastCompletedLevelIndex() + 1;
                // check for user data, only need to ask about reloading if they have progress
                if (hasEarnedCoins || levelsCompleted > 0)
                {
                    // Players with coins or levels are asked before their data is replaced; the
                    // popup is created on the main thread.
                    Samite.DispatchToMainThread(ShowRelinkPopup);
                }
                else
                {
                    // no data to worry about, just reload
                    RelinkOrRelinkAll();
                }
                // Returning skips InvokeCallback here; the relink calls receive
                // s_CompleteCallback, and OnKeep reports directly.
                return;
            }
        }
        else
        {
            Log.Warning("LinkAccountCallback", "response FAIL, error: {0}", response.Error);
            // Any other failure removes the identity added before the request, then reports false.
            Authentication.Session.RemoveUserIdentity(s_SocialService.UserID);
        }

        // True only when the success branch ran.
        InvokeCallback(response.IsSuccess);
    }

  /// <summary>
  /// Completion passes to the relink helpers, which receive s_CompleteCallback.
  /// </summary>
  private static void RelinkOrRelinkAll()
  {
    // only want to automatically re-link all account on new connect, not on resume
    if (s_SocialService.SocialServiceType == SocialServices.FACEBOOK
        && GameMetaPlatform.instance != null && GameMetaPlatform.instance.IsLoggedIn)
    {
      Log.Info("RelinkOrRelinkAll", "relinking all the platform account and the anonymous id");
      ReLinkAllSocialAccount.RelinkAllAccount((FacebookService)s_SocialService, GameMetaPlatform.instance, s_conflictUserId, s_CompleteCallback);
    }
    else
    {
      Log.Info("RelinkOrRelinkAll", "just relinking the anonymous account");
      ReLinkSocialAccount.RelinkAccount(s_SocialService, s_conflictUserId, false, s_CompleteCallback);
    }
  }

    private static void ShowRelinkPopup()
    {
        // show popup
        GameObject dialog = Singleton<UIPopupManager>.Instance.CreateHighPriorityPopup(UIDialogType.SmallTwoButtonDialog);
        ScreenDialog dialogScreen = dialog.GetComponent<ScreenDialog>();
        // With the cancel button hidden, Keep and Reload are the only choices.
        dialogScreen.SetCancelButtonActive(false);  // cancel button should close popup

        string dialogHeader = PetsLocalization.Get("strings", kAccountAlreadyLinkedHeaderKey);
        string socialService = GetSocialServiceName(s_SocialService.SocialServiceType);
        string dialogBody = PetsLocalization.Get("strings", kAccountAlreadyLinkedBodyKey, socialService);
        ScreenDialog.ButtonOption button1 = new ScreenDialog.ButtonOption() { m_ButtonOption = "#Keep", m_Action = OnKeep };
        ScreenDialog.ButtonOption button2 = new ScreenDialog.ButtonOption() { m_ButtonOption = "#Reload", m_Action = OnReload };
        dialogScreen.Init(dialogHeader, dialogBody, button1, button2);  // add functionality to buttons
    }

  /// <summary>
  /// Any other service type logs a warning and yields an empty name in the popup body.
  /// </summary>
  private static string GetSocialServiceName(SocialServices serviceType)
  {
    switch (serviceType)
    {
      case SocialServices.FACEBOOK:    return PetsLocalization.Get("strings", "#Facebook");
      case SocialServices.GOOGLEPLAY:  return PetsLocalization.Get("strings", "#GooglePlay");
      case SocialServices.GAMECENTER:  return PetsLocalization.Get("strings", "#GameCenter");
    }

    Log.Warning("GetSocialServiceName", "Couldn't find string for social service type ({0}).  Please add a string for it and hook it into LinkSocialAccount.GetSocialServiceName()", serviceType);
    return string.Empty;
  }
  
  /// <summary>
  /// Facebook: drop the new identity, log out of Facebook if signed in, and report failure. Other
  /// services relink with true instead of the false RelinkOrRelinkAll passes.
  /// </summary>
  static private void OnKeep()
  {
    if (s_SocialService.SocialServiceType == SocialServices.FACEBOOK)
    {
      IFacebookManager facebook = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
      // do not re-link local with existing account, wipe data, revert to anonymous
      Authentication.Session.RemoveUserIdentity(s_SocialService.UserID);
      
      // if we're logged into facebook, just forcefully log out
      bool facebookLoggedIn = facebook.IsLoggedIn;
      if(facebookLoggedIn)
      {
        facebook.LogOut();
      }
      InvokeCallback(false);
    }
    else  // gamecenter or google play
    {
      ReLinkSocialAccount.RelinkAccount(s_SocialService, s_conflictUserId, true, s_CompleteCallback);
    }
  }

  static private void OnReload()
  {
    RelinkOrRelinkAll();
  }

  /// <summary>
  /// Does nothing without a callback; the result is passed by ref with ExistingLink false.
  /// </summary>
  private static void InvokeCallback(bool success)
  {
    if (s_CompleteCallback != null)
    {
      LinkSocialAccountResult result = new LinkSocialAccountResult(success);
      s_CompleteCallback(ref result);
    }
  }
}
