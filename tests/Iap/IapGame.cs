using System;
using System.Collections.Generic;
using System.Reflection;
using GameServer;
using leash.core.config;
using leash.core.iap;
using leash.core.network;
using leash.core.subsystems;
using leash.game.ui;
using Newtonsoft.Json.Linq;
using Pets.Tests.User;
using UnityEngine;
using Xunit;

namespace Pets.Tests.Iap
{
	// Starts the subsystems of purchases the way the game does (GameStartup's own definitions, narrowed by UserGame) for a
	// new player on a new device, on an app config that sells coins; puts in the scene the objects that purchases use
	// (zFriendFlixUser, zCrazyKitchenCredits, zAdManager) and builds the popups of purchases as prefabs.
	public static class IapGame
	{
		public const string kCoinsSku = "com.ea.pets.coins100";
		public const string kBigCoinsSku = "com.ea.pets.coins500";
		public const string kStarterPackSku = "com.ea.pets.starterpack";
		public const string kPurchaseConfirmPrefab = "UI/Popups/PurchaseConfirm";
		public const string kCoinStorePrefab = "UI/Popups/CoinStore";
		public const string kCoinRowPrefab = "UI/CoinStoreRow";

		// Coins for sale (100 for $0.99, 500 for $3.99), a starter pack for levels 1-10 (200 coins and 3 lives)
		// and a product bought with coins (extra moves for 50 coins).
		public const string kStore = @"{
			""mtxProducts"": [
				{ ""title"": ""#Coins_Small"", ""google_id"": ""com.ea.pets.coins100"", ""price"": ""0.99"", ""quantityBase"": 100,
				  ""consumable"": true, ""displayInStore"": true, ""bundledGifts"": [] },
				{ ""title"": ""#Coins_Big"", ""google_id"": ""com.ea.pets.coins500"", ""price"": ""3.99"", ""quantityBase"": 500,
				  ""consumable"": true, ""displayInStore"": true, ""bundledGifts"": [] },
				{ ""title"": ""#StarterPack"", ""google_id"": ""com.ea.pets.starterpack"", ""price"": ""1.99"", ""quantityBase"": 200,
				  ""consumable"": true, ""displayInStore"": false, ""bundledGifts"": [ { ""giftType"": 1, ""quantity"": 3 } ] }
			],
			""purchaseProducts"": [ { ""id"": ""ExtraMoves"", ""cost"": 50, ""quantity"": 1, ""includedPowerUps"": [] } ],
			""starterPacks"": [ { ""productGoogleId"": ""com.ea.pets.starterpack"", ""minLevel"": 1, ""maxLevel"": 10 } ]
		}";

		private static readonly string s_Device = SystemInfo.deviceUniqueIdentifier;

		public static GameServerStandIn Server
		{
			get { return UserGame.Server; }
		}

		public static IIAPManager IAP
		{
			get { return GameSystems.Get<IIAPManager>(); }
		}

		public static string UserId
		{
			get { return Authentication.Session.UserID; }
		}

		// Starts the subsystems of the given interfaces (and the IAP manager) for a new player; editConfig changes the app
		// config, beforeStart runs just before the subsystems start.
		public static void Start(Action<JObject> editConfig = null, Action beforeStart = null, params Type[] interfaces)
		{
			NewDevice();
			Authentication.Logout();
			UserGame.Reset();
			Singleton.DestroySingletons();
			UserGame.EditAppConfig(config =>
			{
				config.Merge(JObject.Parse(kStore));
				if (editConfig != null)
				{
					editConfig(config);
				}
			});
			NimbleBridge_StandIn.Reset();
			Upsight.StandInReset();
			NimbleBridge_MTX.StandInAddCatalogItem(kCoinsSku, 0.99f);
			NimbleBridge_MTX.StandInAddCatalogItem(kBigCoinsSku, 3.99f);
			NimbleBridge_MTX.StandInAddCatalogItem(kStarterPackSku, 1.99f);
			Server.WalletUnavailable = false;

			if (beforeStart != null)
			{
				beforeStart();
			}
			List<Type> roots = new List<Type>(interfaces);
			roots.Add(typeof(IIAPManager));
			roots.Add(typeof(leash.game.ICoroutineManager));
			roots.Add(typeof(IUIGlobal));
			roots.Add(typeof(leash.game.analytics.IAnalytics));
			roots.Add(typeof(leash.core.shutdown.IShutdownHook));
			roots.Add(typeof(IGameConfigManager));
			Assert.True(UserGame.Start(roots.ToArray()));
			// The game starts on the app config it ships, then takes the server's.
			RunUntil(() => Authentication.IsAuthenticated && GAEAppConfigService.Instance.CurrentSource == GAEHelper.Source.SERVER);

			// The scene's objects of the player's coins, gifts and credits, and of ads.
			new GameObject("zFriendFlixUser").AddComponent<zFriendFlixUser>();
			zCrazyKitchenCredits credits = new GameObject("zCrazyKitchenCredits").AddComponent<zCrazyKitchenCredits>();
			credits.m_Connectors = new List<zCrazyKitchenCredits.Connector>();
			new GameObject("zAdManager").AddComponent<zAdManager>();
			RunSeconds(0.5f);	// their start and its saves

			// The popups of purchases as prefabs: the purchase dialog, and the coin store with its row, offer wall button
			// and ads panel.
			RegisterPopup(UIDialogType.PurchaseConfirmation, kPurchaseConfirmPrefab, go =>
			{
				UIPurchaseConfirmDialog dialog = go.AddComponent<UIPurchaseConfirmDialog>();
				dialog.m_SuccessRoot = Child(go, "Success");
				dialog.m_FailureRoot = Child(go, "Failure");
			});
			StandIn.RegisterPrefab(kCoinRowPrefab, go => go.AddComponent<UICoinIAP>());
			Action<GameObject> coinStore = go =>
			{
				UICoinStore store = go.AddComponent<UICoinStore>();
				store.m_ItemParent = Child(go, "Items");
				store.m_IAPEntryPrefab = Resources.Load<GameObject>(kCoinRowPrefab);
				store.m_OfferwallButton = Child(go, "OfferWall");
				store.m_OfferwallButton.AddComponent<UIOfferWallButton>();
				store.m_AdButtonPanel = Child(go, "AdButtons");
			};
			RegisterPopup(UIDialogType.CoinStore, kCoinStorePrefab, coinStore);
			RegisterPopup(UIDialogType.ContextualCoinStore, kCoinStorePrefab, coinStore);
		}

		// Builds the popup of the type as a prefab at the path (under Resources), added to UIGlobal's list of popups.
		public static void RegisterPopup(UIDialogType type, string path, Action<GameObject> build)
		{
			StandIn.RegisterPrefab(path, build);
			FieldInfo field = typeof(UIPopupManager).GetField("m_PopupReferences", BindingFlags.Instance | BindingFlags.NonPublic);
			Dictionary<UIDialogType, string> popups = (Dictionary<UIDialogType, string>)field.GetValue(UIPopupManager.Instance) ?? new Dictionary<UIDialogType, string>();
			popups[type] = "Assets/Resources/" + path + ".prefab";
			UIPopupManager.Instance.PopupPrefabDictionary = popups;
		}

		public static GameObject Child(GameObject parent, string name)
		{
			GameObject child = new GameObject(name);
			child.transform.SetParent(parent.transform, false);
			return child;
		}

		// A new device: a new player on the server.
		public static void NewDevice()
		{
			SystemInfo.deviceUniqueIdentifier = "iap-" + Guid.NewGuid().ToString("N");
		}

		// Stops the game and gives the device its own id back, so that the next test starts clean.
		public static void End()
		{
			GameSystems.Instance.Shutdown();
			Singleton.DestroySingletons();
			Authentication.Logout();
			SystemInfo.deviceUniqueIdentifier = s_Device;
		}

		// The requests this test's player sent under the path.
		public static List<GameServerStandIn.RecordedRequest> RequestsTo(string pathPrefix)
		{
			return Server.RequestsTo(pathPrefix).FindAll(r => r.Headers.ContainsKey("user_id") && r.Headers["user_id"] == UserId);
		}

		public static void RunUntil(Func<bool> condition)
		{
			UserGame.RunUntil(condition);
		}

		// Runs the game for the given seconds of game time, letting the network answer between frames.
		public static void RunSeconds(float seconds)
		{
			int frames = Mathf.CeilToInt(seconds / StandIn.FrameStep);
			for (int i = 0; i < frames; i++)
			{
				StandIn.RunFrames(1);
				System.Threading.Thread.Sleep(1);
			}
		}

		// Buys a product with the coin store row's buy button (UICoinIAP) and waits until the purchase has ended.
		public static UIPurchaseConfirmDialog BuyFromCoinRow(string sku)
		{
			UICoinIAP row = new GameObject("UICoinIAP").AddComponent<UICoinIAP>();
			row.m_Product = IAP.GetIAPProduct(sku);
			row.BuyCoins();
			RunUntil(() => !IAP.IsPurchasing());
			return PurchaseDialog();
		}

		// The purchase dialog the game put up last, or null.
		public static UIPurchaseConfirmDialog PurchaseDialog()
		{
			UIPurchaseConfirmDialog[] dialogs = Resources.FindObjectsOfTypeAll<UIPurchaseConfirmDialog>();
			return dialogs.Length == 0 ? null : dialogs[dialogs.Length - 1];
		}
	}
}
