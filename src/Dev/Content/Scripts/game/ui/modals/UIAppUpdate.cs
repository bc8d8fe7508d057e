/*
 * On start, picks the forced or the suggested app-update panel from the user's updateRequired
 * flag, and hides the cancel button. It then fills in the title and body. Their string ids come
 * from Config, with built-in defaults, and are looked up in the "strings" table.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using leash.core.localization.ui;
using leash.game.localization;

public class UIAppUpdate : MonoBehaviour 
{
	public GameObject m_NonIncentivizedObject;
	public GameObject m_ForceUpdate;
	public GameObject m_SuggestUpdate;
    public TMPro_LocalizedLabel m_UpdateText;
    public TMPro_LocalizedLabel m_TitleText;
    public GameObject m_cancelButton;

	void Start()
	{
		// True selects the forced panel and its texts; false selects the suggested ones.
		bool isForced = zFriendFlixUser.instance.updateRequired;

		UIGlobal.setActiveSafe( m_cancelButton, false );
		UIGlobal.setActiveSafe( m_ForceUpdate, isForced );
		UIGlobal.setActiveSafe( m_SuggestUpdate, !isForced );
		UIGlobal.setActiveSafe( m_NonIncentivizedObject, true );

        // Both ids are always replaced below; these initial values are never shown.
        string headerTextId = string.Empty;
        string bodyTextId = string.Empty;
        if (isForced)
        {
            headerTextId = Config.getValue<string>("AppUpdateHeaderForcedTextId", "#Forced_Update_Title");
            bodyTextId = Config.getValue<string>("AppUpdateBodyForcedTextId", "#Forced_Update_Desc");
        }
        else
        {
            headerTextId = Config.getValue<string>("AppUpdateHeaderSuggestedTextId", "#Suggested_Update_Title");
            bodyTextId = Config.getValue<string>("AppUpdateBodySuggestedTextId", "#Suggested_Update_Desc");
        }

        UIGlobal.setLabelTextSafe(m_TitleText, PetsLocalization.Get("strings", headerTextId));
        UIGlobal.setLabelTextSafe(m_UpdateText, PetsLocalization.Get("strings", bodyTextId));
	}
}
