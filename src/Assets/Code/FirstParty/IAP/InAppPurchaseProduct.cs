/*
 * Holds one product's store configuration, copied once from an MtxProduct in the constructor, and
 * derives names and prices from it. Identifier is Google_ID on every platform. FriendlyName and
 * FriendlyNameAN take the last dot-separated segment of Identifier and append a price. The
 * constructor does not set Dollars, so the price-based names show 0 until a caller sets it.
 */
using System;
using System.Collections.Generic;
using leash.core.config.model;
using UnityEngine;

namespace leash.core.iap
{
	public class InAppPurchaseProduct
	{
		private int m_ValueDisplay;

		private int m_GroupId;

		private int m_MinLevel;

		/// <summary>
		/// Defaults to true, but the constructor always overwrites it from mtxProduct.consumable;
		/// InAppPurchase uses it to choose the item type reported when granting.
		/// </summary>
		private bool m_Consumble = true;

		private bool m_DisplayInStore = true;

		public string Title { get; private set; }

		public string iOS_ID { get; private set; }

		public string Google_ID { get; private set; }

		public string FacebookProductURL { get; private set; }

		public string Description { get; private set; }

		public string Price { get; private set; }

		public bool Consumable
		{
			get
			{
				return this.m_Consumble;
			}
			private set
			{
				this.m_Consumble = value;
			}
		}

		public string SpriteName { get; private set; }

		public string DealTextBase { get; private set; }

		public string CurrencyCode { get; private set; }

		public bool DisplayInStore
		{
			get
			{
				return this.m_DisplayInStore;
			}
			private set
			{
				this.m_DisplayInStore = value;
			}
		}

		public int ValueDisplay
		{
			get
			{
				return this.m_ValueDisplay;
			}
			private set
			{
				this.m_ValueDisplay = value;
			}
		}

		public int GroupId
		{
			get
			{
				return this.m_GroupId;
			}
			private set
			{
				this.m_GroupId = value;
			}
		}

		public int MinLevel
		{
			get
			{
				return this.m_MinLevel;
			}
			private set
			{
				this.m_MinLevel = value;
			}
		}

		public string DealText { get; private set; }

		public string Identifier
		{
			get
			{
				return this.Google_ID;
			}
		}

		public string FriendlyName
		{
			get
			{
				// For example, Identifier x.y.coins_small with Dollars 4.99 gives coins_small
				// $4.99.
				return AIUtils.Last<string>(this.Identifier.Split(new char[]
				{
					'.'
				}), 0) + " $" + this.Dollars;
			}
		}

		public string FriendlyNameAN
		{
			get
			{
				// The same segment joined with cents instead, so Dollars 4.99 gives
				// coins_small_499.
				return AIUtils.Last<string>(this.Identifier.Split(new char[]
				{
					'.'
				}), 0) + "_" + this.PriceInCents;
			}
		}

		public string DefinitionsPrice { get; set; }

		public int Quantity { get; private set; }

		public float Dollars { get; set; }

		public int PriceInCents
		{
			get
			{
				// Rounds instead of truncating because 4.99 * 100 comes out slightly under 499 in
				// float; rounding gives 499.
				return Mathf.RoundToInt(this.Dollars * 100f);
			}
		}

		public List<BundledGift> BundledGifts { get; private set; }

		public InAppPurchaseProduct(MtxProduct mtxProduct)
		{
			this.Title = mtxProduct.title;
			this.iOS_ID = mtxProduct.ios_id;
			this.Google_ID = mtxProduct.google_id;
			this.FacebookProductURL = mtxProduct.facebookProductURL;
			this.Description = mtxProduct.description;
			this.Price = mtxProduct.price;
			this.Consumable = mtxProduct.consumable;
			this.SpriteName = mtxProduct.spriteName;
			this.DealTextBase = mtxProduct.dealTextBase;
			this.CurrencyCode = mtxProduct.currencyCode;
			this.DisplayInStore = mtxProduct.displayInStore;
			this.ValueDisplay = mtxProduct.valueDisplay;
			this.Quantity = mtxProduct.quantityBase;
			this.GroupId = mtxProduct.groupId;
			this.MinLevel = mtxProduct.minLevel;
			// mtxProduct.bundledGifts must be non-null. Each entry becomes a BundledGift whose
			// SourceID is this product's Identifier, which is why Google_ID is assigned before the
			// loop.
			this.BundledGifts = new List<BundledGift>();
			for (int i = 0; i < mtxProduct.bundledGifts.Count; i++)
			{
				BundleGift bundleGift = mtxProduct.bundledGifts[i];
				BundledGift item = new BundledGift
				{
					GiftType = (zFriendFlixUser.GiftTypes)bundleGift.giftType,
					Quantity = bundleGift.quantity,
					SourceID = this.Identifier
				};
				this.BundledGifts.Add(item);
			}
		}
	}
}
