/*
 * Drives a settings panel whose image objects mirror three stored on/off preferences (music, sound
 * effects and hints) and whose buttons flip them. Button presses arrive as UIMessageEvent
 * commands. The handler inverts the stored bool and saves it. It then either refreshes the hints
 * image directly or raises a toggle event, which each enabled instance, this one included, answers
 * by refreshing its own image. Listeners exist only between OnEnable and OnDisable. The music
 * image also depends on the audio manager's system volume, so it is refreshed again on audio-focus
 * events.
 */
using leash.core;
using leash.core.audio;
using leash.core.behaviour;
using leash.core.common;
using leash.core.logging;
using leash.core.scripting;
using leash.core.subsystems;
using leash.game;
using leash.game.events;
using leash.game.ui;
using UnityEngine;


public class UISettingsPane : MonoBehaviour
{
	public GameObject m_MusicImage;
	public GameObject m_SfxImage;
	public GameObject m_HintImage;
	public GameObject m_CheatButton;
	public GameObject m_RetryButton;
	private ZEventBank m_EventBank;
	private GameObject m_SettingChangedInstance;

	private void Start(){
		// The retry button is hidden while the selected level is an Orange Throne event level.
		UIGlobal.setActiveSafe (this.m_RetryButton, !SubsystemContainerSingleton<GameSystems>.Get<IGameManager> ().SelectedLevelRuntime.IsOrangeThroneEventLevel);
		this.UpdateSFXButton ();
		this.UpdateMusicButton ();
		this.UpdateHintsButton ();
	}

	private void OnEnable(){
		this.m_EventBank = new ZEventBank (new ZEventBank.ListenerSet[]{
			ZEventBank.Listener<UIMessageEvent> (new ZEventSystem.EventDelegate<UIMessageEvent> (this.OnUIMessageEvent)),
			ZEventBank.Listener<ToggleMusicEvent> (new ZEventSystem.EventDelegate<ToggleMusicEvent> (this.OnToggleMusicEvent)),
			ZEventBank.Listener<ToggleSfxEvent> (new ZEventSystem.EventDelegate<ToggleSfxEvent>(this.OnToggleSfxEvent)),
			ZEventBank.Listener<Assets.Pets.Scripts.AudioFocusEvent> (new ZEventSystem.EventDelegate<Assets.Pets.Scripts.AudioFocusEvent> (this.OnAudioFocusEvent))
		});
		// Hints have no toggle event, so their image is re-read each time the pane is enabled.
		this.UpdateHintsButton ();
	}

	protected virtual void OnDisable(){
		this.m_EventBank.RemoveAll ();
		if (this.m_SettingChangedInstance != null){
			ZDestroy.Destroy (this.m_SettingChangedInstance, 0f, ZDestroy.Flags.Default);
			this.m_SettingChangedInstance = null;
		}
	}

	private void OnUIMessageEvent(UIMessageEvent e){
		string command;
		switch (command = e.command) {
		case "MusicControl":
			// A missing key reads as true, so the first press turns music off.
			bool musicEnabled = ZUserKeys.GetBool ("EnableMusic", true);
			ZUserKeys.SetBool ("EnableMusic", !musicEnabled);
			ZUserKeys.Save ();
			ZEventSystem.Raise (new ToggleMusicEvent ());
			break;
		case "SFXControl":
			bool sfxEnabled = ZUserKeys.GetBool ("EnableSfx", true);
			ZUserKeys.SetBool ("EnableSfx", !sfxEnabled);
			ZUserKeys.Save ();
			ZEventSystem.Raise (new ToggleSfxEvent ());
			break;
		case "ShowCheats":
			IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal> ();
			if (uiGlobal != null) {
				uiGlobal.ShowDebugMenu ();
			}
			break;
		case "ShowHints":
			bool hintsEnabled = ZUserKeys.GetBool ("EnableHints", true);
			ZUserKeys.SetBool ("EnableHints", !hintsEnabled);
			ZUserKeys.Save ();
			this.UpdateHintsButton ();
			break;
		}
	}

	private void OnToggleMusicEvent(ToggleMusicEvent e){
		this.UpdateMusicButton ();
	}

	private void OnToggleSfxEvent(ToggleSfxEvent e){
		this.UpdateSFXButton ();
	}

	private void OnAudioFocusEvent(Assets.Pets.Scripts.AudioFocusEvent e){
		this.UpdateMusicButton ();
	}

	private void UpdateSFXButton(){
		// Each image is optional; with none assigned the refresh does nothing.
		if (this.m_SfxImage == null) {
			return;
		}
		bool sfxEnabled = ZUserKeys.GetBool ("EnableSfx", true);
		this.m_SfxImage.SetActive (sfxEnabled);
	}

	private void UpdateMusicButton(){
		if (this.m_MusicImage == null) {
			return;
		}
		bool musicEnabled = ZUserKeys.GetBool ("EnableMusic", true);
		// Music shows as on only if it is enabled and the system volume is not near zero. For
		// example, enabled with volume 0 shows as off.
		bool hasSystemVolume = !Mathf.Approximately (SubsystemContainerSingleton<GameSystems>.Get<Assets.Pets.Scripts.IAudioManager> ().GetSystemVolume (), 0f);
		this.m_MusicImage.SetActive (musicEnabled && hasSystemVolume);
	}

	private void UpdateHintsButton(){
		if (this.m_HintImage == null) {
			return;
		}
		bool hintsEnabled = ZUserKeys.GetBool ("EnableHints", true);
		this.m_HintImage.SetActive (hintsEnabled);
	}
}
