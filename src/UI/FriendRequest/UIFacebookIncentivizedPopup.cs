/*
 * A dialog that prompts a Facebook login and grants a reward for it. Setup reads the login state
 * to toggle the pre- and post-login object lists and the collect and OK buttons. When Setup is
 * called right after a new link, it also starts the reward coroutine, whose callback records
 * success. Closing the dialog after a recorded success launches coin, life and power-up doobers.
 * Setup hides the whole popup when the user is not of age or the Facebook kill switch is present.
 */
using System;
using System.Collections.Generic;
using leash.core.config;
using leash.core.config.model;
using leash.core.facebook;
using leash.core.killswitches;
using leash.core.localization;
using leash.core.logging;
using leash.core.subsystems;
using leash.game;
using leash.game.analytics;
using leash.game.facebook;
using leash.game.subsystems;
using leash.game.ui;
using UnityEngine;

public class UIFacebookIncentivizedPopup : UILeashDialog
{
   protected UIFacebookIncentivizedPopup()
      : base( "UIFacebookIncentivizedPopup" )
   {
   }

   public void Setup( bool newLink )
   {
      bool isLoggedOut = !SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>().IsLoggedIn;

      // Use the pre/post login lists to enable/disable bits of UI as we're doing.
      if( m_PreLoginList != null && m_PostLoginList != null )
      {
         foreach( GameObject go in m_PreLoginList )
         {
            go.SetActive( isLoggedOut );
         }

         foreach( GameObject go in m_PostLoginList )
         {
            go.SetActive( !isLoggedOut );
         }
      }

      // Are we logged in?
      if( !isLoggedOut )
      {
         // We've just logged in, give the user their reward.
         if( newLink )
         {
            // Cleared before the coroutine starts, so closing before the callback arrives launches
            // no doobers.
            m_AwardResult = false;
            SubsystemContainerSingleton<GameSystems>.Get<ICoroutineManager>().StartCoroutine( zCurrentUser.instance.FacebookLoginRewardController.TryGiveReward( OnRewardGiven ) );
         }
      }

      // Collect shows only when logged in after a new link, and OK only when logged in without
      // one. A logged-out user sees neither button.
      UIGlobal.setActiveSafe( m_CollectRewardButton, isLoggedOut ? false : newLink );
      UIGlobal.setActiveSafe( m_OkButton, !isLoggedOut && !newLink ) ;
      UIGlobal.setActiveSafe( this.gameObject, zCurrentUser.instance.IsOfAge && !Singleton<KillSwitchManager>.Instance.IsKillSwitchPresent( KillSwitch.FACEBOOK ) );
   }

   #region Callbacks
   public void CollectIncentivizedLoginReward()
   {
      // Only records the analytics acceptance; the reward itself is started in Setup.
      Analytics.Offer( "FBLoginPopup", AMOfferAction.Accepted );
   }

   public void LoginToFacebook()
   {
      FacebookUtil.Login( LoginLocation.ConnectPrompt );
   }
   #endregion

   public override void CloseDialog()
   {
      // The base close runs first; doobers launch afterward only if the reward succeeded.
      base.CloseDialog();

      if( m_AwardResult )
      {
         AnimateDoobers();
      }      
   }

   #region Private Helpers
   private void OnRewardGiven( zFriendFlixUser.CAsyncOperationResult result )
   {
      // A failure trips the assert and leaves m_AwardResult false, so no doobers launch.
      Log.Assert( result.Success, "OnRewardGiven", "Failed to give Facebook Reward!" );
      m_AwardResult = result.Success;
   }

   private void AnimateDoobers()
   {
      // Doobers launch only when a SagaMap instance exists. Each RewardItem, built from its named
      // entry, supplies the quantity for its doober.
      if( m_AwardResult && SagaMap.Get != null )
      {
         // Create a RewardItem to get the quantities..
         RewardItem coins = new RewardItem( "IncentivizedLoginCoinReward" );
         RewardItem lives = new RewardItem( "IncentivizedLoginLivesReward" );
         RewardItem powerup = new RewardItem( "IncentivizedLoginPowerUpReward");

         IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();

         UIDoober coinDoobers = uiGlobal.CreateDoober( zFriendFlixUser.GiftTypes.Coins, coins.m_Quantity );
         UIDoober liveDoobers = uiGlobal.CreateDoober( zFriendFlixUser.GiftTypes.InfiniteLives, lives.m_Quantity );
         UIDoober powerupDoobers = uiGlobal.CreateDoober( zFriendFlixUser.GiftTypes.PowerupPregameColorbomb, powerup.m_Quantity );

         // Each doober is launched only if it was created, so one missing doober does not stop the
         // others.
         if( coinDoobers != null ) { coinDoobers.Launch( DooberBehavior.Single ); }
         if( liveDoobers != null ) { liveDoobers.Launch( DooberBehavior.Single ); }
         if( powerupDoobers != null ) { powerupDoobers.Launch( DooberBehavior.Single ); }
      }
   }
   #endregion

   #region Fields
   public List<GameObject> m_PreLoginList, m_PostLoginList;

   [SerializeField] GameObject m_CollectRewardButton;
   [SerializeField] GameObject m_OkButton;

   #endregion

   #region Private Variables

   private bool m_AwardResult;

   #endregion
}
