/*
 * Shows a single reward. Setup parses the reward string into a RewardItem, sets the icon to that
 * gift type's HiddenReveal sprite, and writes the quantity into the number label. UITierReward
 * calls it once for each filled slot.
 */
using leash.core.localization.ui;

public class UIRewardDisplay : UnityEngine.MonoBehaviour
{
	public UnityEngine.UI.Image m_Icon;
	public TMPro_LocalizedLabel m_Number;

	public void Setup(string reward)
	{
		leash.game.ui.IUIGlobal ui = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.ui.IUIGlobal>();
		RewardItem rewardItem = new RewardItem(reward);
		m_Icon.sprite = ui.GiftResource.GetDisplaySprite(GiftDisplayRes.Context.HiddenReveal, rewardItem.m_GiftType);
		m_Number.text = rewardItem.m_Quantity.ToString();
	}
}
