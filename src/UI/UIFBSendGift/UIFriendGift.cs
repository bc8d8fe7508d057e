/*
 * One row in a list of received Facebook app requests, either a life request or a gift. Setup
 * stores the owner and the request, picks the localized message and button text, and loads the
 * sender's profile picture into the icon. A click marks the row as fulfilling and hands it to the
 * owner, which reports the outcome through SetFulfilled to swap the visible groups.
 */
using UnityEngine;
using leash.core.config;
using leash.core.config.model;
using leash.core.facebook;
using leash.core.killswitches;
using leash.core.localization;
using leash.core.localization.ui;
using TMPro;
using leash.game.facebook;
using leash.game.localization;
using leash.core.subsystems;
using leash.game.ui;
using UnityEngine.UI;

public class UIFriendGift : MonoBehaviour
{
   #region Properties

   public AppRequest<GiftAppRequestData> AppRequest { get; private set; }
   public bool IsFullfilling { get; private set; }
   public bool IsFulfilled { get; private set; }

   #endregion


   #region Public API

   public void Setup( UIReceiveAppRequests owner, AppRequest<GiftAppRequestData> request )
   {
      User user             = request.Info.From;
      GiftAppRequestData data  = request.Data;

      m_Owner = owner;
      AppRequest = request;

      LocString message     = null;
      LocString buttonText  = null;

      // determine the message and buttonText to display in this instance
      if( data.IsRequest == true )
      {
         message    = PetsLocalization.CreateLocString( "strings", "#UI_LifeRequested_Desc", user.FirstName );
         buttonText = PetsLocalization.CreateLocString( "strings", "#Mail_Send" );
      }
      else
      {
         buttonText  = PetsLocalization.CreateLocString( "strings", "#Mail_Collect" );

         string giftString = zFriendFlixUser.getGiftString( AppRequest.Data.GiftType, AppRequest.Data.Quantity );

         if( AppRequest.Data.Quantity > 1 )
         {
            message  = PetsLocalization.CreateLocString( "strings", "#Facebook_SendGiftMessage_GenericPlural", user.FirstName, giftString );
         }
         else
         {
            message     = PetsLocalization.CreateLocString( "strings", "#UI_ReceivedGift", user.FirstName);
         }
      }

      // Missing labels are skipped, so the row can be set up without them.
      if( descriptionLabel != null )
      {
         descriptionLabel.LocalizedString   = message;
      }

      if( buttonLabel != null )
      {
         buttonLabel.LocalizedString    = buttonText;
      }

      if( m_FacebookIcon != null )
      {
         // The icon loads the picture itself and falls back to its default sprite until a texture
         // is available.
         IProfilePicture picture = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>().GetProfilePicture( user );
         m_FacebookIcon.Setup( picture );
      }
   }

   public void SetFulfilled( bool success )
   {
      // Clears the in-progress flag whatever the outcome; a failure leaves IsFulfilled false and
      // shows the unfulfilled group.
      IsFullfilling = false;
      IsFulfilled   = success;

      UIGlobal.setActiveSafe( fulfilledGroup, success );
      UIGlobal.setActiveSafe( unfulfilledGroup, !success );
   }

   public void FulfillButtonClicked()
   {
      // Set before calling the owner, so the owner already sees this row as in progress.
      IsFullfilling = true;
      m_Owner.FulfillButtonClicked( this );
   }
   #endregion


   #region Fields

   public TMPro_LocalizedLabel  descriptionLabel;
   public TMPro_LocalizedLabel  buttonLabel;

   [SerializeField] GameObject  unfulfilledGroup;
   [SerializeField] GameObject  fulfilledGroup;

   [SerializeField] GameObject  inventoryFullGroup;
   [SerializeField] GameObject  inventoryNotFullGroup;
   [SerializeField] UIFacebookIcon m_FacebookIcon;

   UIReceiveAppRequests m_Owner;

   #endregion
}
