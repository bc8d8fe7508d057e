/*
 * Adapts an IFacebookManager to the ISocialService interface by exposing its login state, user id,
 * name and access token, and links the player's account once Facebook login and game
 * authentication have both happened. The constructor subscribes to the manager's login-status
 * event, and Shutdown must be called to remove that subscription. When login is reported and the
 * player is already authenticated, linking starts at once. Otherwise it waits for an
 * AuthenticationSuccessEvent. A successful link raises a FacebookLinkedEvent.
 */
using System;
using leash.core.facebook;
using leash.core.logging;
using leash.core.socialservices;

public class FacebookService : ISocialService
{
    private readonly IFacebookManager m_Facebook;

    private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Social, "FacebookService");


    public FacebookService(IFacebookManager facebook)
    {
        m_Facebook = facebook;
        // This subscription lasts until Shutdown removes it, so the manager keeps calling this
        // instance until then.
        m_Facebook.LoggedInStatusChanged += OnLoginEvent;
    }

    public bool IsLoggedIn { get { return m_Facebook.IsLoggedIn; } }

    public string UserID
    {
        get
        {
            var user = m_Facebook.LoggedInUser;
            if (user == null)
            {
                // With no user, UserID gives null but UserName gives an empty string.
                return null;
            }
            return user.Id;
        }
    }

    public string UserName
    {
        get
        {
            var user = m_Facebook.LoggedInUser;
            if (user == null)
            {
                return string.Empty;
            }
            return user.FullName;
        }
    }

    public string ExternalAuthCode { get { return m_Facebook.AccessToken; } }
    public SocialServices SocialServiceType { get { return SocialServices.FACEBOOK; } }
    public string LoginSource { get; set; }
    public bool IsKillSwitchEnabled { get { return false; } }
    private LogEmitter Log { get { return s_Log; } }

    public void Shutdown()
    {
        m_Facebook.LoggedInStatusChanged -= OnLoginEvent;
    }

    public void GetExternalAuthCode(Action<bool> callback)
    {
        // Reports success at once without fetching anything, because the token is read straight
        // from the manager.
        callback(true);
    }

    void OnLoginEvent(bool loggedIn)
    {
        // Logout notifications are ignored.
        if (loggedIn)
        {
            if (Authentication.IsAuthenticated)
            {
                LinkAccount(null);
            }
            else
            {
                ZEventSystem.AddListener<AuthenticationSuccessEvent>(LinkAccount);
            }
        }
    }


  private void LinkAccount(AuthenticationSuccessEvent authenticationEvent)
  {
    // The listener is removed first, so a deferred link runs only once per wait.
    ZEventSystem.RemoveListener<AuthenticationSuccessEvent>(LinkAccount);
    if (!Authentication.IsAccountLinked(this))
    {
      LinkSocialAccount.LinkAccount(this, OnLinkComplete);
    }
  }

  private void OnLinkComplete(ref LinkSocialAccountResult result)
  {
    // A failed link raises no event.
    if (result.Success)
    {
      // FB connected, eventually other things can hook into this event
      ZEventSystem.Raise(new FacebookLinkedEvent(ref result));
    }
  }
}
