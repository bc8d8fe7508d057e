/*
 * Shows a recipe slot's state: lock and dim appear when it is not enabled, background and icon
 * when it is, and the two completion markers are set independently of enabling.
 */
using UnityEngine;

using leash.core.subsystems;
using leash.game.progress;

public class UIRecipe : MonoBehaviour
{
    public GameObject m_Lock;
    public GameObject m_Completed;
    public GameObject m_CompletedPres;
    public GameObject m_Background;
    public GameObject m_DimBackground;
	public GameObject m_Icon;

    public void Setup( bool bEnabled, bool bCompleted, bool bCompletedPres )
    {
        UIGlobal.setActiveSafe( m_Lock, !bEnabled );
        UIGlobal.setActiveSafe( m_Completed, bCompleted );
        UIGlobal.setActiveSafe( m_CompletedPres, bCompletedPres );
        UIGlobal.setActiveSafe( m_Background, bEnabled );
        UIGlobal.setActiveSafe( m_DimBackground, !bEnabled );
        UIGlobal.setActiveSafe(m_Icon, bEnabled);
    }
}
