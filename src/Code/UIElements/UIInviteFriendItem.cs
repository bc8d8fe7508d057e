/*
 * Drives one selectable friend row in an invite list. SetupInviteItem is called once per row: it
 * stores the friend and the toggle callback, shows an icon matching the message type, and fills in
 * the name and profile picture. The checkmark object's visibility is the row's only selection
 * state: IsSelected reads it, while SetSelected and Toggle write it.
 */
using com.ea.leash.events;
using leash.core;
using leash.core.facebook;
using leash.core.localization.ui;
using leash.core.subsystems;
using UnityEngine;

public class UIInviteFriendItem : MonoBehaviour
{
    public delegate void OnFriendItemToggled();

    [SerializeField]
    private GameObject m_GateIcon;

    [SerializeField]
    private GameObject m_HeartIcon;

    [SerializeField]
    private GameObject m_Checkmark;

    [SerializeField]
    private TMPro_LocalizedLabel m_NameLabel;

    [SerializeField]
    private UIFacebookIcon m_FacebookIcon;

    /// <summary>
    /// Supplied by the owning list and invoked after every Toggle. Because SetSelected does not
    /// invoke it, setting rows from code does not report back to the owner.
    /// </summary>
    private UIInviteFriendItem.OnFriendItemToggled m_OnFriendItemToggled;

    /// <summary>
    /// Uses activeInHierarchy rather than activeSelf, so a checked row reads as unselected while
    /// any parent of the checkmark is inactive.
    /// </summary>
    public bool IsSelected
    {
        get
        {
            return this.m_Checkmark.activeInHierarchy;
        }
    }

    public User Friend
    {
        get;
        private set;
    }

    public void SetupInviteItem(User user, UIInviteFriends.MessageType eType, UIInviteFriendItem.OnFriendItemToggled onFriendItemToggled)
    {
        this.m_OnFriendItemToggled = onFriendItemToggled;
        this.Friend = user;
        // Only RequestLife shows the heart and only RequestViralGateKey shows the gate; Invite and
        // SendLife rows show neither icon.
        if (eType != UIInviteFriends.MessageType.RequestLife)
        {
            if (eType == UIInviteFriends.MessageType.RequestViralGateKey)
            {
                UIGlobal.setActiveSafe(this.m_GateIcon, true);
            }
        }
        else
        {
            UIGlobal.setActiveSafe(this.m_HeartIcon, true);
        }
        UIGlobal.setLabelTextSafe(this.m_NameLabel, user.FullName);
        if (this.m_FacebookIcon != null)
        {
            this.m_FacebookIcon.Setup(SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>().GetProfilePicture(user));
        }
    }

    public void SetSelected(bool selected)
    {
        if (this.m_Checkmark != null)
        {
            this.m_Checkmark.SetActive(selected);
        }
    }

    public void Toggle()
    {
        if (this.m_Checkmark != null)
        {
            // Flips the checkmark first and then fires the callback, so the owner sees the new
            // state. With no checkmark assigned, neither happens.
            this.m_Checkmark.SetActive(!this.IsSelected);
            if (this.m_OnFriendItemToggled != null)
            {
                this.m_OnFriendItemToggled();
            }
        }
    }
}
