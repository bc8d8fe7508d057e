using leash.core.subsystems;
using UnityEngine;

using Assets.Pets.Scripts;


/// <summary>
/// Settings for music and sound fx
/// </summary>
public class SoundSettings : MonoBehaviour
{
	public GameObject		m_SFXCheckmark;
	public GameObject		m_MusicCheckmark;
	
	#region MonoBehaviour Functions
	private void OnEnable()
	{
		//Check to see if audio is currently silenced..
		bool bAudioIsSilenced = ( Mathf.Approximately( SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().GetSystemVolume(), 0f ) );
		
		//In this instance local variables are only used to update the settings button display...
		//the 'real' game code will check preferences when it actually uses the value.
		if ( m_SFXCheckmark != null )
		{
			// A missing key counts as enabled.
			bool bToggleSFX = ZUserKeys.GetBool( "EnableSfx", true );
			SetSFXCheckmark( bToggleSFX );
		}
		if ( m_MusicCheckmark != null )
		{
			bool bToggleMusic = ZUserKeys.GetBool( "EnableMusic", true );
			// The music checkmark shows only when the preference is on and the system volume is
			// not about zero. SFX ignores the volume.
			SetMusicCheckmark( !bToggleMusic ? false : !bAudioIsSilenced );
		}

		// The listener is added on every enable and removed in OnDisable, so each enabled instance
		// holds one subscription.
		ZEventSystem.AddListener<AudioFocusEvent>( OnAudioFocusEvent );
	}


	private void OnDisable()
	{
		ZEventSystem.RemoveListener<AudioFocusEvent>( OnAudioFocusEvent );
	}

	void OnAudioFocusEvent( AudioFocusEvent e )
	{
		//Get the current music setting
		bool bToggleMusic = ZUserKeys.GetBool( "EnableMusic", true );

		//If we gained audio focus play back at the user setting, otherwise mute
		if( e.GainedFocus == true )
		{
			// On regaining focus, the preference is shown without rechecking the system volume.
			SetMusicCheckmark( bToggleMusic );
		}
		else
		{
			SetMusicCheckmark( false );
		}
	}
	
	#endregion
	
	#region Local Methods
	
	/// <summary>
	/// Once assigned to the music toggle button's OnClick event this method is called to notify all instances of this class
	/// that the settings have changed.
	/// </summary>
	public void ToggleMusic()
	{
		bool bToggleMusic = ZUserKeys.GetBool( "EnableMusic", true );
		// This writes the inverse of the stored value. With the default of true, the first toggle
		// turns music off.
		SetMusic( !bToggleMusic );
		
		// Notify subscribers that this setting has changed
		ZEventSystem.Raise( new ToggleMusicEvent() );
	}

	/// <summary>
	/// Once assigned to the sfx toggle button's OnClick event this method is called to notify all instances of this class
	/// that the settings have changed.
	/// </summary>
	public void ToggleSFX()
	{
		bool bToggleSFX = ZUserKeys.GetBool( "EnableSfx", true );
		SetSFX( !bToggleSFX );

		// Notify subscribers that this setting has changed
		ZEventSystem.Raise( new ToggleSfxEvent() );
	}

	/// <summary>
	/// Sets the music's value in User Keys and updates the checkbox.
	/// </summary>
	/// <param name="value"></param>
	private void SetMusic( bool value )
	{
		// The value is written to both stores and saved before the checkmark changes.
		zCurrentUser.instance.setBool("EnableMusic", value, UserDataStore.LocalAndServer);
		zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Toggle Music");
		
		SetMusicCheckmark( value );
	}

	/// <summary>
	/// Sets the sfx's value in User Keys and updates the checkbox.
	/// </summary>
	/// <param name="value"></param>
	private void SetSFX( bool value )
	{
		zCurrentUser.instance.setBool("EnableSfx", value, UserDataStore.LocalAndServer);
		zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Toggle SFX");
		
		SetSFXCheckmark( value );
	}

	/// <summary>
	/// Sets the visibility of the music checkmark.
	/// </summary>
	/// <param name="value">Value to show or hide the music checkmark</param>
	private void SetMusicCheckmark( bool value )
	{
        UIGlobal.setActiveSafe( m_MusicCheckmark, value );
	}

	/// <summary>
	/// Sets the visibility of the sfx checkmark.
	/// </summary>
	/// <param name="value">Value to show or hide the sfx checkmark</param>
	private void SetSFXCheckmark( bool value )
	{
        UIGlobal.setActiveSafe( m_SFXCheckmark, value );
	}

	#endregion
}
