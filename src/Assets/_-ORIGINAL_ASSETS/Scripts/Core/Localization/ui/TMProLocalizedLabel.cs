/*
 * Implements a TextMesh Pro label that shows a localized string and keeps it current. In play
 * mode, Awake applies the game's font, builds a LocString from the table and key, and joins a
 * static reload event; OnDestroy leaves the event and detaches the string. The text is rewritten
 * each time the LocString invokes the process listener that the LocalizedString setter installs.
 * The LocUtils debug flags can switch the display to the key or the unprocessed string.
 */
using System;

using UnityEngine;

using TMPro;

using leash.core.localization;
using leash.core.subsystems;
using leash.game.localization;

namespace leash.core.localization.ui
{
	[ExecuteInEditMode]
	[AddComponentMenu("Mesh/TextMesh Pro Localized Label")]
	public class TMPro_LocalizedLabel : TextMeshProUGUI
	{
		[SerializeField]
		private string m_TableName = "strings";

		[SerializeField]
        private string m_Key = string.Empty;

        [SerializeField]
        private string m_FontStyle = string.Empty;

		[SerializeField]
		private bool m_UseFontStyle = false;

		[SerializeField]
		private bool m_UseBuiltInStrings = false;

		private LocString				m_LocString;

        private bool					m_IsInitialized;

		/// <summary>
		/// Static, so ReloadAllLabels reaches every label that subscribed in play mode.
		/// </summary>
		private static event Action<bool>	s_ReloadAllLabelsEvent;

		/// <summary>
		/// Reading runs Initialize first, so the string exists even when Awake skipped it, as in
		/// edit mode. Setting moves the process listener from the old string to the new one and
		/// redraws at once; setting null clears the text.
		/// </summary>
		public LocString LocalizedString
		{
			get
			{
				this.Initialize();
				return this.m_LocString;
			}
			set
			{
				if (this.m_LocString != value)
				{
					if (this.m_LocString != null)
					{
						this.m_LocString.RemoveProcessListener(UpdateText);
					}

					this.m_LocString = value;

					if (this.m_LocString != null)
					{
						this.m_LocString.AddProcessListener(UpdateText);
					}

					this.UpdateText(false);
				}
			}
		}

		public string Key
		{
			get { return( this.m_Key ); }
		}

		public string TableName
		{
			get { return( this.m_TableName ); }
		}

		public string FontStyle
		{
			get { return( this.m_FontStyle ); }
		}

        /// <summary>
        /// In edit mode only the overlay setting and the base Awake run; no string or subscription
        /// is created.
        /// </summary>
        protected override void Awake()
        {
            isOverlay = true;

			if (Application.isPlaying)
			{
				this.SetFontAssetsFromGame();
				this.Initialize();
				s_ReloadAllLabelsEvent += OnReloadLabelEvent;
			}
            
            base.Awake();
        }

        protected override void OnDestroy()
        {
			if (Application.isPlaying)
			{
				s_ReloadAllLabelsEvent -= OnReloadLabelEvent;
			}

        	// Removes the listener so the string no longer calls back into a destroyed label.
        	this.LocalizedString = null;

            base.OnDestroy();
        }

        public static void ReloadAllLabels(bool reimportAssets)
        {
        	if (s_ReloadAllLabelsEvent != null)
        	{
        		s_ReloadAllLabelsEvent(reimportAssets);
        	}
        }

		public void ProcessString()
		{
			if( this.LocalizedString != null )
				this.LocalizedString.ProcessString();
		}

		public void SetParameters(params object[] parameters)
		{
			if( this.LocalizedString != null )
				this.LocalizedString.SetParameters( parameters );
		}

		/// <summary>
		/// Ignored unless m_UseFontStyle is set. The material and the stored style change only in
		/// play mode with a localization subsystem present, and m_hasFontAssetChanged flags the
		/// change for TextMesh Pro.
		/// </summary>
		public void SetFontStyle(string fontStyle )
		{
			if( !m_UseFontStyle )
				return;
			
			bool success = false;
			if (Application.isPlaying)
			{
				IPetsLocalization localization = SubsystemContainerSingleton<GameSystems>.Get<IPetsLocalization>();
                if (localization != null)
				{
					this.fontBaseMaterial = localization.GetFontStyleMaterial(fontStyle);
					success = true;
				}
			}

			if (success)
			{
				this.m_hasFontAssetChanged = true;
				m_FontStyle = fontStyle;
			}
		}

        /// <summary>
        /// With reimportAsset true, the font and style are reapplied before the string reloads.
        /// </summary>
        private void OnReloadLabelEvent(bool reimportAsset)
        {
            if (reimportAsset)
            {
                SetFontAssetsFromGame();
            }

            if (LocalizedString != null)
            {
                LocalizedString.Reload();
            }
        }

        private void SetFontAssetsFromGame()
        {
            IPetsLocalization localization = SubsystemContainerSingleton<GameSystems>.Get<IPetsLocalization>();
            if (localization == null)
            {
                return;
            }

            this.font = localization.GetFontAsset();
            SetFontStyle(m_FontStyle);
        }

		/// <summary>
		/// Runs once per label. A key set in the inspector wins; otherwise text beginning with # is
		/// taken as the key, so text #Title becomes key #Title. With no key, no string is created
		/// and the label keeps its text.
		/// </summary>
		private void Initialize()
		{
			if (!m_IsInitialized)
			{
				m_IsInitialized = true;

				if (string.IsNullOrEmpty(this.m_Key) && (!string.IsNullOrEmpty(this.text)) && (this.text[0] == '#'))
				{
					this.m_Key = this.text;
				}

				if ((this.m_LocString == null) && !string.IsNullOrEmpty(this.m_Key))
				{
					if (m_UseBuiltInStrings)
					{
						SetBuiltInString(m_Key);
					}
					else
					{
						this.LocalizedString = PetsLocalization.CreateLocString(this.m_TableName, this.m_Key);
					}
				}
			}
		}

        /// <summary>
        /// With the localization subsystem present, the built-in text becomes the single parameter
        /// of #String_Parameter in the strings table and is processed immediately. Without the
        /// subsystem, the text is set directly and no LocString is attached, so later reloads leave
        /// this label unchanged.
        /// </summary>
        public void SetBuiltInString(string key)
        {
            m_Key = key;
            m_UseBuiltInStrings = true;

            IPetsLocalization localization = SubsystemContainerSingleton<GameSystems>.Get<IPetsLocalization>();
            if (localization != null)
            {
                string languageCode = localization.CurrentLanguageCode;

				this.LocalizedString = localization.CreateLocString("strings", "#String_Parameter", true, LanguageConfig.Instance.GetBuiltInString( this.m_Key, languageCode ) );
            }
            else
            {
                string languageCode = RenrobexPlugin.Instance.GetLanguageCode();
				this.text = LanguageConfig.Instance.GetBuiltInString( this.m_Key, languageCode );
            }
        }

        /// <summary>
        /// Parameterless form, registered as the LocString's process listener.
        /// </summary>
        private void UpdateText()
        {
            UpdateText(false);
        }

        /// <summary>
        /// With reloadLocString true, the string is reloaded instead of drawn. Otherwise ShowKeys
        /// outranks ShowUnprocessedStrings, and with neither flag set the processed text is shown.
        /// </summary>
        private void UpdateText(bool reloadLocString)
        {
            if (this.m_LocString != null)
            {
            	if (reloadLocString)
            	{
					if (this.LocalizedString != null)
					{
						this.LocalizedString.Reload();
					}
				}
				else if (LocUtils.GetDebugFlag(LocUtils.DebugFlags.ShowKeys))
				{
					this.text = this.m_LocString.Key;
				}
				else if (LocUtils.GetDebugFlag(LocUtils.DebugFlags.ShowUnprocessedStrings))
				{
					this.text = this.m_LocString.UnprocessedString;
				}
				else
				{
					this.text = this.m_LocString.ProcessedString;
				}
			}
			else
			{
                this.text = string.Empty;
			}
        }
    }
}
