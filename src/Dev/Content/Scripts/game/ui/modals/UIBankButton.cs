/*
 * Defines the event for a finished coin purchase. A bank button spawns a purchase effect whenever
 * that event is raised while the button is enabled.
 */
using UnityEngine;
using leash.game.analytics;

public class CoinPurchaseComplete : ZGameEvent
{
    /// <summary>
    /// Number of coins the purchase added.
    /// </summary>
    public int m_nAddAmount;

    public CoinPurchaseComplete( int nAddAmount )
    {
        m_nAddAmount = nAddAmount;
    }
} 

public class UIBankButton : MonoBehaviour
{
    public GameObject m_PurchaseEffect;
    public Transform m_PurchaseEffecPosition;

    /// <summary>
    /// Listening only between enable and disable keeps disabled buttons from spawning effects.
    /// </summary>
    private void OnEnable()
    {
        ZEventSystem.AddListener<CoinPurchaseComplete>(OnCoinPurchaseComplete);
    }

    private void OnDisable()
    {
        ZEventSystem.RemoveListener<CoinPurchaseComplete>(OnCoinPurchaseComplete);
    }

    private void OnCoinPurchaseComplete(CoinPurchaseComplete e)
    {
        Prefabber.Build(m_PurchaseEffect, m_PurchaseEffecPosition, true );
    }
}
