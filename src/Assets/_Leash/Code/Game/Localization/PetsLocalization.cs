using System;
using System.Collections;
using System.Globalization;
using leash.core.localization;
using leash.core.localization.tokens;
using leash.core.localization.ui;
using leash.core.logging;
using leash.core.subsystems;
using TMPro;
using UnityEngine;

namespace leash.game.localization
{
	/// <summary>
	/// The game's localization subsystem: loads the string tables of the player's language (LanguageConfig,
	/// StringTableConfig) into a StringTableProcessor, with the fonts and localized images of that language, and
	/// answers localized strings. "{n}" tokens of a string are filled in with the n-th parameter.
	/// </summary>
	public class PetsLocalization : IPetsLocalization
	{
		private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Localization, "PetsLocalization");

		// Answers while no localization subsystem is up: it has no tables, so every key shows as missing.
		private static readonly StringTableProcessor s_NoTablesProcessor = new StringTableProcessor();

		private StringTableProcessor m_Processor;
		private TokenContext m_ParameterContext;
		private FontAssetContainer m_FontAssets = new FontAssetContainer();
		private ImageTableContainer m_ImageTable = new ImageTableContainer();
		private LanguageConfig.Language m_CurrentLanguage;
		private NumberFormatInfo m_NumberFormat = NumberFormatInfo.InvariantInfo;

		#region Statics

		/// <summary>
		/// The processed string of a key of a table, its "{n}" tokens filled in with the parameters.
		/// </summary>
		public static string Get(string tableName, string key, params object[] parameters)
		{
			IPetsLocalization localization = SubsystemContainerSingleton<GameSystems>.Get<IPetsLocalization>();
			if (localization == null)
			{
				return s_NoTablesProcessor.GetProcessedString(tableName, key, parameters);
			}
			return localization.GetProcessedString(tableName, key, parameters);
		}

		/// <summary>
		/// A LocString of a key of a table, processed at once when it can be (a plain string, or parameters given).
		/// </summary>
		public static LocString CreateLocString(string tableName, string key, params object[] parameters)
		{
			IPetsLocalization localization = SubsystemContainerSingleton<GameSystems>.Get<IPetsLocalization>();
			LocString locString = localization == null ? s_NoTablesProcessor.CreateLocString(tableName, key, true, parameters) : localization.CreateLocString(tableName, key, true, parameters);
			// A text that is no key (a number, a name, a string already processed: no leading '#') and not in the table shows as it is.
			if (locString != null && !string.IsNullOrEmpty(key) && key[0] != '#' && locString.ProcessedString == LocString.kMissingStringAffix + tableName + '-' + key + LocString.kMissingStringAffix)
			{
				locString.ProcessedString = key;
			}
			return locString;
		}

		/// <summary>
		/// A whole number with the digit grouping of the player's language ("12,345" in English).
		/// </summary>
		public static string FormatNumber(int number)
		{
			IPetsLocalization localization = SubsystemContainerSingleton<GameSystems>.Get<IPetsLocalization>();
			NumberFormatInfo format = localization != null ? localization.NumberFormat : NumberFormatInfo.InvariantInfo;
			return number.ToString("N0", format);
		}

		#endregion Statics

		#region IPetsLocalization

		public LanguageConfig.Language CurrentLanguage
		{
			get { return m_CurrentLanguage; }
		}

		public string CurrentLanguageCode
		{
			get { return m_CurrentLanguage != null ? m_CurrentLanguage.Code : null; }
		}

		public NumberFormatInfo NumberFormat
		{
			get { return m_NumberFormat; }
		}

		public LocString CreateLocString(string tableName, string key, bool processImmediately, params object[] parameters)
		{
			return m_Processor.CreateLocString(tableName, key, processImmediately, parameters);
		}

		public LocString CreateLocString(string tableName, int keyHash, bool processImmediately, params object[] parameters)
		{
			return m_Processor.CreateLocString(tableName, keyHash, processImmediately, parameters);
		}

		public string GetProcessedString(string tableName, string key, params object[] parameters)
		{
			return m_Processor.GetProcessedString(tableName, key, parameters);
		}

		public string GetProcessedString(string tableName, int keyHash, params object[] parameters)
		{
			return m_Processor.GetProcessedString(tableName, keyHash, parameters);
		}

		public TMP_FontAsset GetFontAsset()
		{
			return m_FontAssets.GetFontAsset();
		}

		public Material GetFontStyleMaterial(string fontStyle)
		{
			return m_FontAssets.GetFontStyleMaterial(fontStyle);
		}

		public Texture GetLocalizedImageTexture(string imageName)
		{
			return m_ImageTable.GetLocalizedImageTexture(imageName);
		}

		#endregion IPetsLocalization

		#region ISubsystem

		public Type[] GetDependencies()
		{
			return null;
		}

		public IEnumerator Initialize(SubsystemContainer container)
		{
			LocUtils.OnLog(OnLocLog);

			if (LanguageConfig.Instance == null || StringTableConfig.Instance == null || StringTableProcessorConfig.Instance == null)
			{
				s_Log.Error("Initialize", "Missing localization configs in Resources/Localization");
				yield return InitializeResult.Failure;
				yield break;
			}

			m_Processor = new StringTableProcessor();
			m_ParameterContext = new TokenContext(CreateParameterTokens());
			m_Processor.AddGlobalTokenContext(m_ParameterContext);

			if (!LoadLanguage(RenrobexPlugin.Instance.GetLanguageCode()))
			{
				yield return InitializeResult.Failure;
				yield break;
			}

			yield return InitializeResult.Success;
		}

		public void Shutdown()
		{
			if (m_Processor != null)
			{
				m_Processor.RemoveGlobalTokenContext(m_ParameterContext);
				m_Processor.StringTables.Clear();
			}
			m_FontAssets.ReleaseFontAssets();
			m_ImageTable.ReleaseImageTable();
		}

		#endregion ISubsystem

		/// <summary>
		/// Switches to another language: its string tables, fonts and images replace the current ones, and every
		/// localized label reloads its string.
		/// </summary>
		public bool SetLanguage(string languageCode)
		{
			if (!LoadLanguage(languageCode))
			{
				return false;
			}

			TMPro_LocalizedLabel.ReloadAllLabels(true);
			return true;
		}

		private bool LoadLanguage(string languageCode)
		{
			LanguageConfig.Language language = LanguageConfig.Instance.GetLanguageByCode(languageCode);
			if (language == null)
			{
				s_Log.Info("LoadLanguage", "Language '{0}' is not supported, using the default '{1}'", languageCode, LanguageConfig.Instance.DefaultLanguageCode);
				language = LanguageConfig.Instance.GetDefaultLanguage();
			}
			if (language == null)
			{
				s_Log.Error("LoadLanguage", "The default language '{0}' is not in the language config", LanguageConfig.Instance.DefaultLanguageCode);
				return false;
			}

			m_CurrentLanguage = language;
			m_NumberFormat = GetNumberFormat(language.Code);

			// The LocStrings made so far hold on to this processor, so it keeps its place and only its tables change.
			m_Processor.StringTables.Clear();
			LoadStringTables(language);
			LoadFontAssets(language);
			LoadImageTable(language);

			s_Log.Info("LoadLanguage", "Loaded language '{0}'", language.Code);
			return true;
		}

		private void LoadStringTables(LanguageConfig.Language language)
		{
			StringTableConfig config = StringTableConfig.Instance;
			if (config.StringTables == null)
			{
				return;
			}

			for (int i = 0; i < config.StringTables.Length; ++i)
			{
				string tableName = config.StringTables[i];
				string path = config.BinaryStringTableRootDirectory + "/" + tableName + language.StringTableSuffix;
				TextAsset textAsset = Resources.Load(path, typeof(TextAsset)) as TextAsset;
				if (textAsset == null)
				{
					s_Log.Error("LoadStringTables", "String table '{0}' not found at '{1}'", tableName, path);
					continue;
				}
				m_Processor.AddStringTableFromTextAsset(tableName, textAsset);
			}
		}

		private void LoadFontAssets(LanguageConfig.Language language)
		{
			m_FontAssets.ReleaseFontAssets();

			FontStyleConfig config = FontStyleConfig.Instance;
			if (config == null)
			{
				return;
			}

			string directory = config.FontAssetRootDirectory + "/" + language.FontSubDirectory + "/";
			m_FontAssets.SetFontAsset(Resources.Load(directory + config.SDFAssetName, typeof(TMP_FontAsset)) as TMP_FontAsset);

			if (config.FontStyles != null)
			{
				for (int i = 0; i < config.FontStyles.Length; ++i)
				{
					FontStyleConfig.FontStyle fontStyle = config.FontStyles[i];
					m_FontAssets.SetFontStyleMaterial(fontStyle.Name, Resources.Load(directory + fontStyle.AssetName, typeof(Material)) as Material);
				}
			}
		}

		private void LoadImageTable(LanguageConfig.Language language)
		{
			m_ImageTable.ReleaseImageTable();

			ImageTableConfig config = ImageTableConfig.Instance;
			if (config == null || config.ImageLocalizationTables == null)
			{
				return;
			}

			ImageTableConfig.ImageLocalizationTable table = config.GetImageTableByLanguage(language.Code.ToLower());
			if (table == null || table.ImageLocalizationList == null)
			{
				return;
			}

			for (int i = 0; i < table.ImageLocalizationList.Length; ++i)
			{
				ImageTableConfig.ImageLocalization image = table.ImageLocalizationList[i];
				string path = config.LocalizedImageRootDirectory + "/" + image.LocalizedImageName;
				m_ImageTable.SetLocalizedImageTexture(image.ImageName, Resources.Load(path, typeof(Texture)) as Texture);
			}
		}

		private static NumberFormatInfo GetNumberFormat(string languageCode)
		{
			try
			{
				return CultureInfo.GetCultureInfo(languageCode).NumberFormat;
			}
			catch (CultureNotFoundException)
			{
				return NumberFormatInfo.InvariantInfo;
			}
		}

		private TokenCollection CreateParameterTokens()
		{
			TokenCollection tokens = new TokenCollection();
			tokens.RegisterTokenHandler<ParameterToken>(ParameterToken.kTokenKey, ProcessParameterToken);
			return tokens;
		}

		// A parameter fills its token as text; a number in the format of the player's language.
		private bool ProcessParameterToken(IToken token, object parameter, out string processedToken)
		{
			if (parameter == null)
			{
				processedToken = null;
				return false;
			}

			IFormattable formattable = parameter as IFormattable;
			processedToken = formattable != null ? formattable.ToString(null, m_NumberFormat) : parameter.ToString();
			return true;
		}

		private static void OnLocLog(LocUtils.LogLevel level, string message)
		{
			switch (level)
			{
				case LocUtils.LogLevel.Error:
					s_Log.Error("LocManager", "{0}", message);
					break;
				case LocUtils.LogLevel.Warning:
					s_Log.Warning("LocManager", "{0}", message);
					break;
				case LocUtils.LogLevel.Info:
					s_Log.Info("LocManager", "{0}", message);
					break;
				default:
					s_Log.Debug("LocManager", "{0}", message);
					break;
			}
		}
	}
}
