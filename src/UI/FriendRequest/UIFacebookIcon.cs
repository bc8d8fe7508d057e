/*
 * Shows a profile picture in a UI Image and falls back to a default sprite when there is no
 * picture or no texture. Setup swaps the picture and moves its Updated subscription; OnEnable and
 * OnDisable add and remove that subscription, so only enabled icons listen. Each update is passed
 * through Samite.DispatchToMainThread before a centered sprite is built from the texture.
 */
using leash.core.facebook;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Carries no data; it signals by its type alone.
/// </summary>
public class FacebookPhotoToggled : ZGameEvent {}

public class UIFacebookIcon : MonoBehaviour
{
   #region Consts
   #endregion
   #region Editor Vars
   public GameObject loadingIconRoot;
   public GameObject             m_BoarderStack;
   public Sprite                 m_defaultFBIcon;
   public Material               m_DefaultFBIconMaterial;

   [SerializeField] Image m_Image;

   leash.core.facebook.IProfilePicture m_Picture;

   #endregion
   #region Methods

   public void Setup( leash.core.facebook.IProfilePicture picture )
   {
      // First, remove events if picture is being changed.
      if( m_Picture != null )
      {
         // Unsubscribes the previous picture so it no longer refreshes this icon.
         TearDownPictureEvents( m_Picture );
      }

      // Then replace the picture
      if( picture != null )
      {
         // A null argument leaves m_Picture unchanged, but its handler has already been removed
         // above.
         m_Picture = picture;
         SetupPictureEvents( picture );
      }

      UpdateImageSprite();
   }

   void OnEnable()
   {
      if( m_Picture != null )
      {
         SetupPictureEvents( m_Picture );
      }
   }

   void OnDisable()
   {
      if( m_Picture != null )
      {
         TearDownPictureEvents( m_Picture );
      }
   }

   void SetupPictureEvents( leash.core.facebook.IProfilePicture picture )
   {
      picture.Updated += PictureUpdated;
   }

   void TearDownPictureEvents( leash.core.facebook.IProfilePicture picture )
   {
      picture.Updated -= PictureUpdated;
   }

   void PictureUpdated( leash.core.facebook.IProfilePicture picture )
   {
      // The sprite is rebuilt through the dispatcher, not directly inside the event handler.
      Samite.DispatchToMainThread( UpdateImageSprite );
   }

   void UpdateImageSprite()
   {
      // Bail out early if we don't have an image.
      if( m_Image == null )
      {
         return;
      }
      
      // Generic image if we're doing a local image.
      if( m_Picture == null )
      {
         m_Image.sprite = m_defaultFBIcon;
         return;
      }
      
      Texture2D texture = m_Picture.Texture;
      
      // If no texture, generic image.
      if( texture == null )
      {
         m_Image.sprite = m_defaultFBIcon;
         return;
      }

      // The sprite covers the whole texture with its pivot at the center; a 128x128 texture gives
      // Rect(0, 0, 128, 128).
      m_Image.sprite = Sprite.Create( texture,
                                      new Rect( 0.0f, 0.0f, texture.width, texture.height ),
                                      new Vector2( 0.5f, 0.5f ) );
   }

   public void ShowBorderStack( bool bShow )
   {
      UIGlobal.setActiveSafe( m_BoarderStack, bShow );
   }
   #endregion
}
