/*
 * Declares the localization subsystem: the current language, its code and number format, and
 * localized strings built from a table name and a key, or the key's int hash, with format
 * parameters. It also supplies the font asset, materials by font style name and localized image
 * textures by name.
 */
using System.Globalization;
using leash.core.localization;
using leash.core.subsystems;
using TMPro;
using UnityEngine;

namespace leash.game.localization
{
	public interface IPetsLocalization : ISubsystem
	{
		LanguageConfig.Language CurrentLanguage { get; }

		string CurrentLanguageCode { get; }

		NumberFormatInfo NumberFormat { get; }

		LocString CreateLocString(string tableName, string key, bool processImmediately, params object[] parameters);

		/// <summary>
		/// Overload taking an int hash of the key in place of the key string.
		/// </summary>
		LocString CreateLocString(string tableName, int keyHash, bool processImmediately, params object[] parameters);

		string GetProcessedString(string tableName, string key, params object[] parameters);

		string GetProcessedString(string tableName, int keyHash, params object[] parameters);

		TMP_FontAsset GetFontAsset();

		Material GetFontStyleMaterial(string fontStyle);

		Texture GetLocalizedImageTexture(string imageName);
	}
}
