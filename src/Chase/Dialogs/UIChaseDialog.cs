/*
 * Shows each chase object's state and handles collecting one reward. InitializeDialog marks a
 * collected entry as the current one but first shows it as active. SetupForCollect builds the
 * reward popup, whose collect button calls OnCollectClicked. That handler destroys the popup and
 * reinitializes the entry with its real collected state.
 */
using UnityEngine;
using UnityEngine.UI;

using leash.core.subsystems;
using leash.game.chase;
using leash.game.ui;

public class UIChaseDialog : UILeashDialog
{
    public UIChaseMessage[] m_ChaseObjects;
    public GameObject m_CollectPrefab = null;
    public Transform m_CollectRoot = null;
    private GameObject m_CollectionInstance = null;
    private ChaseObjectInfo m_CurrentCollectingInfo = null;

    public override void InitializeDialog()
    {
        m_CurrentCollectingInfo = null;

        IChaseManager chaseMgr = SubsystemContainerSingleton<GameSystems>.Get<IChaseManager>();
        if (chaseMgr != null && m_ChaseObjects != null)
        {
            // Walking from the last index down makes the highest-indexed collected entry the
            // current one. Lower collected entries show their real state.
            for (int i = m_ChaseObjects.Length-1; i >= 0; --i)
            {
                ChaseObjectInfo info = chaseMgr.GetChaseInfo(i);

                if (m_CurrentCollectingInfo == null && info.State == ChaseObjectState.Collected)
                {
                    m_CurrentCollectingInfo = info;

                    // A copy set to Active is displayed, while the stored info keeps the Collected
                    // state for the later reinitialization in OnCollectClicked.
                    ChaseObjectInfo animationOnlyInfo = new ChaseObjectInfo(info);
                    animationOnlyInfo.State = ChaseObjectState.Active;
                    m_ChaseObjects[i].Initialize(animationOnlyInfo);
                }
                else
                {
                    m_ChaseObjects[i].Initialize(info);
                }
            }
        }

        base.InitializeDialog();
    }

    public void SetupForCollect(RewardSet reward)
    {
        m_CollectionInstance = Prefabber.Build(m_CollectPrefab, m_CollectRoot);
        if (m_CollectionInstance != null)
        {
            UIChaseCollectPopup collectPopup = m_CollectionInstance.GetComponent<UIChaseCollectPopup>();
            if (collectPopup != null)
            {
                collectPopup.Initialize(this, reward);
            }
        }
    }

    public void OnCollectClicked()
    {
        // With nothing being collected, the click just closes the dialog.
        if (m_CurrentCollectingInfo == null) {
            CloseDialog();
            return;
        }

        if (m_CollectionInstance != null)
        {
            ZDestroy.Destroy(m_CollectionInstance, 0f, ZDestroy.Flags.Default);
        }

        // Rank is used as the index into m_ChaseObjects here, so it has to lie within that array's
        // bounds.
        m_ChaseObjects[m_CurrentCollectingInfo.Rank].Initialize(m_CurrentCollectingInfo);
    }
}
