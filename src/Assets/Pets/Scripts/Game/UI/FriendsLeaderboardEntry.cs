/*
 * Fills one leaderboard row with its rank, level, name and profile icon. A null user shows the
 * player's own layout with a localized "#You" name. Any other user shows the friend layout with
 * that friend's name and a gift button wired to the given owner.
 */
using UnityEngine;
using leash.core.localization.ui;
using leash.core.facebook;
using leash.core.subsystems;
using leash.game.localization;

public class FriendsLeaderboardEntry : MonoBehaviour
{
    public TMPro_LocalizedLabel m_NameLabel;
    public TMPro_LocalizedLabel m_RankLabel;
    public TMPro_LocalizedLabel m_LevelLabel;

    public GameObject m_SelfRoot;
    public GameObject m_FriendRoot;

    public UISendGiftButton m_GiftComponent;
    public UIFacebookIcon m_Icon;

    public void Initialize(int rank, User user, int level, IUISendGiftButtonOwner owner)
    {
        m_RankLabel.text = rank.ToString();
        m_LevelLabel.SetParameters(level);

        if (user == null)
        {
            UIGlobal.setActiveSafe(m_SelfRoot, true);
            UIGlobal.setActiveSafe(m_FriendRoot, false);

            if (m_NameLabel != null)
            {
                m_NameLabel.LocalizedString = PetsLocalization.CreateLocString("strings", "#You");
            }
        }
        else
        {
            UIGlobal.setActiveSafe(m_SelfRoot, false);
            UIGlobal.setActiveSafe(m_FriendRoot, true);

            UIGlobal.setLabelTextSafe(m_NameLabel, user.FullName);
            m_GiftComponent.SetupGiftButton(user, owner);
        }

        if (m_Icon != null)
        {
            var facebookManager = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
            // For the player's own row, user is null here, so the picture lookup receives null.
            m_Icon.Setup(facebookManager.GetProfilePicture(user));
        }
    }
}
