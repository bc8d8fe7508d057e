/*
 * Keeps the map's heart display in step with the player's lives. It refreshes on Start, on each
 * lives update and on each UI connector update, and it shows an infinity icon in place of the
 * counter once unlimited lives have been purchased.
 */
using UnityEngine;
using leash.core.subsystems;
using leash.game.progress;

//-------------------------------------------------------------
public class UIMapHearts : MonoBehaviour
{
	public GameObject m_UnlockEffect;
	public GameObject m_InfinityIcon;
	public GameObject m_GoldenHearts;
	public GameObject m_StandardHearts;
	public GameObject m_Counter;

	ZEventBank m_EventBank;

	//---------------------------------------------------------
	void OnEnable()
	{
		// Listeners are created on enable and removed on disable, so a disabled display ignores
		// both events.
		m_EventBank = new ZEventBank
		(
			ZEventBank.Listener<LivesUpdatedEvent>(OnLivesUpdated),
			ZEventBank.Listener<UIConnectorUpdateEvent>(OnUIConnectorUpdateEvent)
		);
	}

	//---------------------------------------------------------
	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	//---------------------------------------------------------
	void OnLivesUpdated(LivesUpdatedEvent e)
	{
		// The unlock effect is switched on here, and this class never switches it off.
		UIGlobal.setActiveSafe(m_UnlockEffect, true);
		UpdateAll();
	}

	//---------------------------------------------------------
	void OnUIConnectorUpdateEvent(UIConnectorUpdateEvent e)
	{
		UpdateAll();
	}

	//---------------------------------------------------------
	void Start()
	{
		UpdateAll();
	}

	//---------------------------------------------------------
	void UpdateAll()
	{
		IPlayerLives playerLives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();

		// Standard hearts are always shown; the golden hearts object is left untouched.
		UIGlobal.setActiveSafe(m_StandardHearts, true);
		UIGlobal.setActiveSafe(m_InfinityIcon, playerLives.HasPurchasedUnlimitedLives);
		UIGlobal.setActiveSafe(m_Counter, !playerLives.HasPurchasedUnlimitedLives);
	}
}
