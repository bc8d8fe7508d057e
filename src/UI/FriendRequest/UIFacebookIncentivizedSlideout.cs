/*
 * A slide-out prompt for Facebook login. On Awake it hides itself when the user is not of age or
 * the Facebook kill switch is present. It starts a login when a Facebook manager exists and logs
 * an error otherwise, and it can force-close the top popup.
 */
using leash.core.behaviour;
using leash.core.config.model;
using leash.core.facebook;
using leash.core.killswitches;
using leash.core.logging;
using leash.core.subsystems;
using leash.game.facebook;
using leash.game.ui;
using UnityEngine;

public class UIFacebookIncentivizedSlideout : BaseBehaviour
{
   private UIFacebookIncentivizedSlideout() : base( LogGroups.UI, "UIFacebookIncentivizedSlideout" )
   {
   }

   public void LoginToFacebook()
   {
      IFacebookManager fbManager = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
      if( fbManager != null )
      {
         FacebookUtil.Login( LoginLocation.ConnectPrompt );
      }
      else
      {
         Log.Error( "LoginToFacebook", "cannot attempt login, no facebook manager" );
      }
   }

   public void ForceCloseDialog()
   {
      // Closes whichever popup is on top of the manager's stack, which may not be this slide-out.
      Singleton<UIPopupManager>.Instance.ForceCloseTopPopup();
   }

   private void Awake()
   {
      UIGlobal.setActiveSafe( this.gameObject, zCurrentUser.instance.IsOfAge && !Singleton<KillSwitchManager>.Instance.IsKillSwitchPresent( KillSwitch.FACEBOOK ) );
   }

   #region Fields
   #endregion
}
