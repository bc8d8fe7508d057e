/*
 * While enabled, listens for the fridge-swipe event and fires the open trigger on this object's
 * Animator. Disabling removes the listener.
 */
using UnityEngine;

public class Chloe_apartment_fridge : MonoBehaviour {
	private ZEventBank m_EventBank;

	private void OnEnable() {
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<ChloeSwipeFridgeEvent>(OnChloeSwipeFridgeEvent)
		);
	}

	public void OnChloeSwipeFridgeEvent(ChloeSwipeFridgeEvent e) {
		Animator xAnim = GetComponent<Animator>();
		xAnim.SetTrigger("Fridge_Open");
	}

	private void OnDisable() {
		m_EventBank.RemoveAll();
	}
}
