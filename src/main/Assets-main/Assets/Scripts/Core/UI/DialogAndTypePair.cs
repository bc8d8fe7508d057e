using System;
using leash.game.ui;

/// <summary>
/// One entry of UIGlobal's table of popups and screens: a dialog type and the asset path of its prefab
/// (a path inside a Resources folder, e.g. "Assets/Resources/UI/OKPopup.prefab").
/// </summary>
[Serializable]
public class DialogAndTypePair
{
	public UIDialogType DialogType = UIDialogType.None;
	public string DialogName;
}
