/*
 * Shows a confirmation dialog for buying a powerup with coins. Setup fills in the description, the
 * coin price and a doober for the item. ConfirmBuyPowerup starts one coin purchase. A success
 * stores the result and closes the dialog; a failure raises the result as an event and allows
 * another press. On close, a successful purchase launches the doober, and DialogFinished receives
 * the result and the inventory item.
 */
using leash.core.localization.ui;
using leash.core.subsystems;
using System;
using UnityEngine;

namespace leash.game.ui.powerup
{
    public class UIPowerupConfirmDialog : UILeashDialog
    {
        public TMPro_LocalizedLabel priceLabel;

        [SerializeField] private GameObject m_ButtonPressVFX;
        [SerializeField] private Transform m_DooberAnchor;
        [SerializeField] private TMPro_LocalizedLabel m_Description;

        /// <summary>
        /// Set only on a successful purchase; DoCloseBehavior passes it on and then clears it, so a
        /// close without a success reports null.
        /// </summary>
        private PowerupPurchaseResult m_Result;
        /// <summary>
        /// Blocks a second purchase and blocks cancelling while a purchase is in flight; it is
        /// reset on enable and after a failed purchase.
        /// </summary>
        private bool m_ButtonPressed = false;
        /// <summary>
        /// Created once by Setup and kept across Setup calls until a successful close launches it
        /// and drops the reference.
        /// </summary>
        private UIDoober m_Doober;

        // Data
        private PowerupInventoryItem m_Inventory = null;

        public event Action<PowerupPurchaseResult, PowerupInventoryItem> DialogFinished;

        protected UIPowerupConfirmDialog() : base("UIPowerupConfirmDialog") { }

        public void OnEnable()
        {
            m_ButtonPressed = false;
        }

        public void ConfirmBuyPowerup()
        {
            // Presses made with more than one finger down are ignored.
            if (UnityEngine.Input.touchCount > 1)
            {
                return;
            }

            if (!m_ButtonPressed)
            {
                m_ButtonPressed = true;
                BuyPowerup(m_Inventory);
            }
        }

        public override void CancelDialog()
        {
            // Once a purchase has started, cancel does nothing, so no canceled event is raised for
            // a purchase that may still succeed.
            if (!m_ButtonPressed)
            {
                ZEventSystem.Raise(new PowerupPurchaseCanceled());
                base.CancelDialog();
            }
        }

        public override bool DoCloseBehavior()
        {
            // Reparenting with worldPositionStays true keeps the doober at its place on screen
            // after it leaves the anchor. Clearing the field makes the next Setup build a new one.
            if (m_Doober != null && m_Result != null && m_Result.m_Success)
            {
                m_Doober.transform.SetParent(this.transform.parent, true);
                m_Doober.Launch(DooberBehavior.Single);
                m_Doober = null;
            }

            if (DialogFinished != null)
            {
                DialogFinished(m_Result, m_Inventory);
            }

            m_Result = null;
            return base.DoCloseBehavior();
        }

        public void Setup(PowerupInventoryItem inventory)
        {
            m_Inventory = inventory;
            UIGlobal.setLabelTextSafe(m_Description, inventory.getPowerup.m_Description);

            // Price
            CoinPurchaseProduct coinProduct = CoinPurchaseProducts.instance.getProduct(inventory.getPowerup.m_CoinProductID);
            // With no coin product found, the price label keeps its previous text.
            if (coinProduct != null)
            {
                UIGlobal.setLabelTextSafe(priceLabel, coinProduct.Cost.ToString());
            }

            if (m_Doober == null)
            {
                IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
                m_Doober = uiGlobal.CreateDoober(m_Inventory.getPowerup.m_GiftType, m_Inventory.product.Quantity);
                // worldPositionStays false places the doober at the anchor's own local position.
                m_Doober.transform.SetParent(m_DooberAnchor, false);
            }
        }

        private void BuyPowerup(PowerupInventoryItem powerup)
        {
            CoinPurchaseProduct coinProduct = CoinPurchaseProducts.instance.getProduct(powerup.getPowerup.m_CoinProductID);
            // With no coin product, no purchase is attempted and no completion callback follows.
            if (coinProduct == null)
            {
                return;
            }

            CoinPurchaseProducts.instance.tryPurchaseProduct(powerup.getPowerup.m_CoinProductID, OnPowerupPurchaseComplete);
        }

        private void OnPowerupPurchaseComplete(CPurchaseResult oPurchaseResult)
        {
            bool success = oPurchaseResult.m_oPurchaseResult == CoinPurchaseProducts.PurchaseResult.Success;
            PowerupPurchaseResult result = new PowerupPurchaseResult(success, oPurchaseResult.m_nTotalPurchaseCents, m_Inventory);

            if (success)
            {
                m_Doober.SetFinishedEvent(result);
                if (m_ButtonPressVFX != null)
                {
                    m_ButtonPressVFX.SetActive(true);
                }
                m_Result = result;

                UIPopupManager.Instance.CloseTopPopup(this);
            }
            else
            {
                // On failure the dialog stays open; the result goes out as an event and the button
                // can be pressed again.
                ZEventSystem.Raise(result);
                m_ButtonPressed = false;
            }
        }
    }
}
