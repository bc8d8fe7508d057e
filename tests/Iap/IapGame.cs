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
		public const string kBigCoinsSku = "com.ea.pets.coins550";
		public const string kStarterPackSku = "com.ea.pets.starterpack";

		// The shipped app config's coins for sale (100 for $0.99, 550 for $4.99, ...) and starter pack for levels 1-10
		// (200 coins and a powerup), a wallet that starts empty, and a product bought with coins (extra moves for 50 coins).
		public const string kStore = @"{
			""seededCurrency"": 0,
			""purchaseProducts"": [ { ""id"": ""ExtraMoves"", ""cost"": 50, ""quantity"": 1, ""includedPowerUps"": [] } ]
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
			Host.StartScene.ListCatalogue(JObject.Parse(Server.AppConfigJson));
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

			// The popups of purchases: the host's prefabs.
			RegisterPopup(UIDialogType.PurchaseConfirmation);
			RegisterPopup(UIDialogType.CoinStore);
			RegisterPopup(UIDialogType.ContextualCoinStore);
		}

		// Adds the popup of the type to UIGlobal's list of popups: the host's prefab, or one built at the path (under Resources).
		public static void RegisterPopup(UIDialogType type, string path = null, Action<GameObject> build = null)
		{
			if (build != null)
			{
				StandIn.RegisterPrefab(path, build);
			}
			path = path ?? "UI/" + type;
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
