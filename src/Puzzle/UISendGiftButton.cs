/*
 * SendGiftEvent carries a single gifting flag. The button remembers its user and owner. Setup asks
 * the gift manager whether that user can receive lives and shows the enabled or disabled objects;
 * a null user counts as disabled. While the cooldown label is active, Update rewrites it every
 * frame from the remaining wait. Presses are forwarded to the owner.
 */
using UnityEngine;
using System;

using leash.core.facebook;
using leash.core.localization.ui;
using leash.core.subsystems;
using leash.game.localization;
using leash.game.progress;
using leash.game.facebook;
using static zFriendFlixUser;

public class SendGiftEvent : ZGameEvent
{
    public bool isGifting { get; private set; }

    public SendGiftEvent(bool isGifting)
    {
        this.isGifting = isGifting;
    }
}

public class UISendGiftButton : MonoBehaviour
{
    public GameObject m_giftingEnabled;
    public GameObject m_giftingDisabled;

    public leash.core.localization.ui.TMPro_LocalizedLabel m_cooldownTime;

    public User ProfileUser { get; private set; }

    private IUISendGiftButtonOwner m_Owner;

    public void SetupGiftButton(User user, IUISendGiftButtonOwner owner)
    {
        ProfileUser = user;
        m_Owner = owner;

        bool bCanGift = false;
        if (user != null)
        {
          bCanGift = SubsystemContainerSingleton<GameSystems>.Get<IGiftManager>().CanSendLivesToFriend(user.Id);
        }

        this.EnableGiftingUI(bCanGift);
    }

    void Update()
    {
        // Reads ProfileUser.Id, so SetupGiftButton with a non-null user is expected before the
        // cooldown label becomes active.
        if( m_cooldownTime != null && m_cooldownTime.gameObject.activeInHierarchy )
        {
            TimeSpan span = SubsystemContainerSingleton<GameSystems>.Get<IGiftManager>().GetTimeUntilFriendCanBeGifted( this.ProfileUser.Id );

            // Passes false as the second argument to DateToAbbreviatedString.
            m_cooldownTime.LocalizedString = StringUtils.DateToAbbreviatedString( span, false );
        }
    }

    /// <summary>
    /// Missing objects are skipped; when both are set, exactly one is active.
    /// </summary>
    public void EnableGiftingUI( bool bEnable )
    {
        if( m_giftingEnabled != null )
        {
          m_giftingEnabled.SetActive( bEnable );
        }
        
        if( m_giftingDisabled != null )
        {
          m_giftingDisabled.SetActive( !bEnable );
        }
    }

    public void GiftPressed()
    {
        if(m_Owner != null)
        {
            m_Owner.OnSendGiftButtonPressed(this);
        }
    }

    public void CooldownPressed()
    {

    }
}
