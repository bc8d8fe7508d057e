using System;
using System.Collections.Generic;
using leash.core.localization.ui;
using leash.game.cascadefeedback;
using leash.game.puzzle;
using leash.game.resourcemanager;
using leash.game.ui;
using UnityEditor.Animations;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	// The prefabs that the start and the jobs load, by Resources path: the game's components on them, and a blank
	// placeholder for each serialized field that the code uses without a null check.
	public static class Prefabs
	{
		public static readonly Dictionary<string, Action<GameObject>> Table = new Dictionary<string, Action<GameObject>>
		{
			{ "Main Camera", g => { g.tag = "MainCamera"; g.AddComponent<Camera>(); } },
			// The start-up prefabber's list: the first flow, which requests the first state.
			{ "InitialFlow", g => g.AddComponent<InitialFlow>() },
			// The app's start-up object; its local notifications are posted when the app goes away and cleared on the return.
			{ "Application", g =>
				{
					g.AddComponent<GameMetaPlatform>(); g.AddComponent<zApplication>(); g.AddComponent<GameAudioScript>(); g.AddComponent<zSocial>();
					zLocalNotification notifications = g.AddComponent<zLocalNotification>();
					notifications.m_GeoTimeConstraint = new zLocalNotification.TimeContraint();
					notifications.m_Notifications = new List<zLocalNotification.Notification>
					{
						Notification("FtueReminder", zLocalNotification.Notification.eEvent.FtueReminder, 24f),
						Notification("LivesRefilled", zLocalNotification.Notification.eEvent.LivesRefilled, 0f),
					};
				}
			},
			{ "FriendFlixUser", g => g.AddComponent<zFriendFlixUser>() },
			{ "CoinPurchaseProducts", g => g.AddComponent<CoinPurchaseProducts>() },
			{ "AdManager", g => g.AddComponent<zAdManager>() },
			{ "Credits", g => g.AddComponent<zCrazyKitchenCredits>().m_Connectors = new List<zCrazyKitchenCredits.Connector>() },
			// The title state: its splash, and the login panel it adds to the loading screen (the play button).
			{ "pfr_title", g =>
				{
					g.AddComponent<StageSet>();
					Title title = g.AddComponent<Title>();
					Title.ui ui = new Title.ui();
					ui.m_ReturnSplash = Resources.Load<GameObject>("TitleReturnSplash");
					ui.m_LoginNew = Resources.Load<GameObject>("TitleLoginNew");
					StartScene.Set(title, "m_UI", ui);
				}
			},
			// The title's splash when the start's loading screen is gone (back from the map): a loading screen, as UIGlobal's Splash.
			{ "TitleReturnSplash", g => g.AddComponent<LoadingScreen>().ChildRoot = Child(g, "ChildRoot") },
			// The title's login panel: Play, and Facebook (UITitleScreen, shown while logged out to a player of age); its
			// Connected mark shows once logged in.
			{ "TitleLoginNew", g =>
				{
					CommandButton(g, "Play", "play");
					UITitleScreen title = g.AddComponent<UITitleScreen>();
					title.m_FacebookButton = Child(g, "Facebook");
					title.m_FacebookButton.AddComponent<Button>();
					PersistentCall.Wire(title.m_FacebookButton, title, "FacebookLoginClicked");
					UILoggedInObjects.LoggedInStateDependentObject facebook = StateDependent(title.m_FacebookButton, UILoggedInObjects.LoggedInState.LoggedOut);
					facebook.throttleOnKillswitch = true;	// not in NotOfAge (hidden from a child), and hidden by Facebook's kill switch
					title.m_StateDependentObjects = new List<UILoggedInObjects.LoggedInStateDependentObject>
					{
						StateDependent(Child(g, "Connected"), UILoggedInObjects.LoggedInState.LoggedInConnected, UILoggedInObjects.LoggedInState.LoggedInNotConnected),
						facebook,
					};
				}
			},
			// The map state: the saga map with its cameras and the prefabs it builds (its UI manager, the map HUD, the
			// level nodes, Max, the gates and zone dividers); its zones come from MapZoneConfig (Map/<zone>).
			{ "pfr_map", g =>
				{
					g.AddComponent<StageSet>();
					SagaMap map = g.AddComponent<SagaMap>();
					map.m_PortraitCamera = Child(g, "Camera_portrait").AddComponent<Camera>();
					map.m_PortraitUICamera = Child(g, "Camera_portrait_ui").AddComponent<Camera>();
					map.m_LandscapeCamera = Child(g, "Camera_landscape").AddComponent<Camera>();
					map.m_LandscapeUICamera = Child(g, "Camera_landscape_ui").AddComponent<Camera>();
					map.m_PortraitCamera.transform.position = new Vector3(0, 0, -map.kDistanceFromCamera);
					map.m_LandscapeCamera.transform.position = new Vector3(0, 0, -map.kDistanceFromCamera);
					map.m_UIManagerPrefab = Resources.Load<GameObject>("Map/UIManager").GetComponent<UIManager>();
					map.m_UnityMapHUD = Resources.Load<GameObject>("Map/MapHUD");
					map.m_MapButton = Resources.Load<GameObject>("Map/MapNode");
					map.m_MapButtonViral = Resources.Load<GameObject>("Map/MapNodeViral");
					map.m_ChapterEndGate = Resources.Load<GameObject>("Map/ContentEndGate");
					map.m_ContentEndGate = map.m_ChapterEndGate;
					map.m_MaxPrefab = Resources.Load<GameObject>("Map/Max");
					map.m_MaxRoot = Child(g, "MaxRoot").transform;
					map.m_ZoneDividerPrefab = Resources.Load<GameObject>("Map/ZoneDivider");
					map.m_FtueDialogPrefab = Resources.Load<GameObject>("Map/FtueDialog");
					map.m_FtueTextKey = "#FTUE_Map_Level1";	// the level-1 tutorial dialog's text
					map.m_PortraitPrefab = Resources.Load<GameObject>("Map/Portrait");
					map.m_RibbonMaterial = new Material((Shader)null);
					map.m_RibbonSpacing = 0.5f;
					map.m_RibbonWidth = 1f;
					map.m_RibbonUVMultiplier = 1f;
					map.m_ScreenPercentOfflimits = 0.1f;
					// The level unlock sequence (its clip's events run the map's steps) and what its steps animate: the paw prints
					// between the nodes, the ribbon's jiggle and brightening.
					g.AddComponent<Animator>().runtimeAnimatorController = Controllers.MapUnlock();
					g.AddComponent<AnimatorRegisterWithManager>().m_Identifier = "map";
					map.m_PawPrefab = Resources.Load<GameObject>("Map/Paw");
					map.m_PawBuffer = 0.5f;
					map.m_PawWidth = 0.25f;
					map.m_SpaceBetweenPaws = 1f;
					map.m_TimeBetweenPaws = 0.1f;
					map.m_JiggleAnimation = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f));
					map.m_JiggleTime = 0.5f;
					map.m_JigglePropagationSpeed = 1f;
					map.m_RibbonBrightenTime = 0.5f;
					GameObject rewards = Child(g, "MapRewards");
					rewards.AddComponent<leash.game.MapRewardsData>();
					rewards.AddComponent<MapRewards>();
				}
			},
			{ "UI/CoinPurchaseFx", g => { } },	// the coin meter's effect for a bought pack (art, blank here)
			{ "Map/UIManager", g =>
				{
					UIManager manager = g.AddComponent<UIManager>();
					manager.m_TreasureChest = Resources.Load<GameObject>("Map/TreasureChest");
					manager.m_OrangeThroneTreasureChest = Resources.Load<GameObject>("Map/OrangeThroneChest");
					manager.m_UpcomingSign = Resources.Load<GameObject>("Map/UpcomingSign");
					manager.m_FetchFtueDialog = Resources.Load<GameObject>("Map/FtueDialog");	// the fetch tutorial's steps
				}
			},
			// The sign of the pet the next chapter introduces (NextUnlockableCharacter, built by its zone's UIUpcomingPetBuilder):
			// its portrait, name and level; while not reached, a press opens its upcoming-pet popup.
			{ "Map/UpcomingSign", g =>
				{
					NextUnlockableCharacter sign = g.AddComponent<NextUnlockableCharacter>();
					sign.m_CharacterPortrait = Child(g, "Portrait").AddComponent<SpriteRenderer>();
					sign.m_NameText = Label(g, "Name");
					sign.m_LevelText = Label(g, "Level", "#LevelParameter");
					sign.m_ActiveRoot = Child(g, "Active");
					sign.m_ActiveRoot.AddComponent<BoxCollider>();
					sign.m_ActiveRoot.AddComponent<Button>();
					PersistentCall.Wire(sign.m_ActiveRoot, sign, "OnClick");
				}
			},
			// The saga map's end-of-chapter chest (UIMapReward, built by its zone's UIMapRewardBuilder): locked, worked towards
			// (its stars), earned (it jiggles) or collected; a press shows its popup (UITreasurePopup), and once collected its
			// opening (UITreasureLevels, the chest's level) shows and the zone builds the next chest.
			{ "Map/TreasureChest", g =>
				{
					UIMapReward chest = MapChest(g);
					chest.m_FtueArrow = Child(g, "FtueArrow");
					chest.m_OpenFx = Child(g, "OpenFx").AddComponent<Prefabber>();
					StartScene.Set(chest.m_OpenFx, "m_Prefabs", new List<GameObject> { Resources.Load<GameObject>("Map/TreasureOpen") });
					chest.m_KillDelayTime = 0.5f;
				}
			},
			{ "Map/TreasureOpen", g =>
				{
					UITreasureLevels levels = g.AddComponent<UITreasureLevels>();
					levels.m_Level1Objects = new[] { Child(g, "Level1") };
					levels.m_Level2Objects = new[] { Child(g, "Level2") };
				}
			},
			// The Orange Throne map's reward chest (UIMapReward): locked, worked towards (its stars), earned (it jiggles) or
			// collected; a press shows its popup.
			{ "Map/OrangeThroneChest", g =>
				{
					MapChest(g);
				}
			},
			{ "Map/Paw", g => { } },
			{ "Map/Portrait", g => { } },
			// The map HUD: its meters (the lives' hearts), the promo and upsell buttons it toggles, and the button that opens
			// the chapters' meta map.
			{ "Map/MapHUD", g =>
				{
					MapHud hud = g.AddComponent<MapHud>();
					hud.m_NoAdAnchor = Child(g, "NoAdAnchor").transform;
					hud.m_BelowAdAnchor = Child(g, "BelowAdAnchor").transform;
					hud.m_TopElements = Child(hud.m_NoAdAnchor.gameObject, "TopElements").transform;
					hud.m_LifeMeter = CommandButton(hud.m_TopElements.gameObject, "Lives", "heartsclicked").gameObject;	// opens the lives popup
					UIMapHearts hearts = hud.m_LifeMeter.AddComponent<UIMapHearts>();
					UIConnector counter = Connector(hud.m_LifeMeter, "Counter", UIConnector.eProcesses.LivesCountUpdated);
					counter.m_UpdateRate = 1f;	// a life back on its timer shows
					hearts.m_Counter = counter.gameObject;
					// The coin meter: the player's balance, and its button, which opens the coin store.
					hud.m_CoinMeter = CommandButton(hud.m_TopElements.gameObject, "Coins", "showcoinstore").gameObject;
					Connector(hud.m_CoinMeter, "Balance", UIConnector.eProcesses.CoinBalance);
					UIBankButton bank = hud.m_CoinMeter.AddComponent<UIBankButton>();	// a bought pack's effect over it
					bank.m_PurchaseEffect = Resources.Load<GameObject>("UI/CoinPurchaseFx");
					bank.m_PurchaseEffecPosition = hud.m_CoinMeter.transform;
					hud.m_CarrotMeter = Child(hud.m_TopElements.gameObject, "Carrots");
					hud.m_MoveMeter = Child(hud.m_TopElements.gameObject, "Moves");
					// Where a reward's doober flies (MapHud.GetDooberTarget): its meter, or off screen.
					hud.m_HeartDooberTarget = Child(hud.m_LifeMeter, "DooberTarget").transform;
					hud.m_CoinDooberTarget = Child(hud.m_CoinMeter, "DooberTarget").transform;
					hud.m_CarrotsDooberTarget = Child(hud.m_CarrotMeter, "DooberTarget").transform;
					hud.m_MovesDooberTarget = Child(hud.m_MoveMeter, "DooberTarget").transform;
					hud.m_OffscreenDooberTarget = Child(g, "OffscreenDooberTarget").transform;
					hud.m_TopElements.gameObject.AddComponent<HideForFetch>();	// the meters give way to the fetch game
					hud.m_XpromoButton = Child(g, "Xpromo");
					hud.m_UniversalPromos = Child(g, "Promos");
					hud.m_UpsellButton = Child(g, "Upsell");
					hud.m_UpsellButton.AddComponent<Button>();
					PersistentCall.Wire(hud.m_UpsellButton, hud, "ShowUpsellPopup");
					// The mail (the message centre) and its count of new messages.
					hud.m_MailIcon = Child(g, "Mail");
					hud.m_MailIcon.AddComponent<Button>();
					PersistentCall.Wire(hud.m_MailIcon, hud, "MessagesButtonClicked");
					hud.m_NewMessagesObject = Child(hud.m_MailIcon, "New");
					hud.m_MessageCountLabel = Label(hud.m_NewMessagesObject, "Count");
					// The video ad's button (shown while the player may watch one): it offers a video for a reward.
					hud.m_VideoAdButton = Child(g, "VideoAd");
					UIVideoAdButton videoAd = hud.m_VideoAdButton.AddComponent<UIVideoAdButton>();
					videoAd.m_VideoAdText = Label(hud.m_VideoAdButton, "Text").gameObject;
					hud.m_VideoAdButton.AddComponent<Button>();
					PersistentCall.Wire(hud.m_VideoAdButton, videoAd, "StartVideoAd");
					Child(g, "MetaMap").AddComponent<Button>();
					PersistentCall.Wire(g.transform.Find("MetaMap").gameObject, hud, "ShowMetaMap");
					// The event's button (shown while the Orange Throne is on): on the saga map it enters the event's map (or, below
					// its required level, says so in the upcoming-pet popup); on the event's map it goes back.
					GameObject eventButton = Child(g, "EventButton");
					UIHUDEventButton events = eventButton.AddComponent<UIHUDEventButton>();
					events.m_OrangeThrone = Child(eventButton, "OrangeThrone");
					events.m_EventTimeRemaining = Label(events.m_OrangeThrone, "TimeRemaining");
					events.m_BaseGame = Child(eventButton, "BaseGame");
					events.m_SagaMapTimeRemaining = Label(events.m_BaseGame, "TimeRemaining");
					eventButton.AddComponent<Button>();
					PersistentCall.Wire(eventButton, events, "OnSelect");
				}
			},
			// The meta map: a segment for each chapter the player can see; tapping one moves the map to its zone.
			{ "Map/MetamapSegment", g =>
				{
					MetamapSegment segment = g.AddComponent<MetamapSegment>();
					segment.m_ChapterName = Label(g, "Name");
					segment.m_StarCount = Label(g, "Stars");
					segment.m_Stars = segment.m_StarCount.gameObject;
					segment.m_ChapterIcon = Child(g, "Icon").AddComponent<Image>();
					segment.m_LockedChapterIcon = Child(g, "LockedIcon").AddComponent<Image>();
					segment.m_Background = Child(g, "Background").AddComponent<Image>();
					segment.m_GrayscaleBackground = Child(g, "GrayscaleBackground").AddComponent<Image>();
					segment.m_Cityscape = Child(g, "Cityscape").AddComponent<RawImage>();
					segment.m_Cityscape.texture = new Texture2D(1, 1);
					segment.m_UnlockedLevels = Child(g, "UnlockedLevels");
					segment.m_LockedLevels = Child(g, "LockedLevels");
					segment.m_RightSpline = Child(g, "RightSpline");
					segment.m_LeftSpline = Child(g, "LeftSpline");
					segment.m_RightCircle = Child(g, "RightCircle");
					segment.m_LeftCircle = Child(g, "LeftCircle");
					segment.m_RightProgress = Child(g, "RightProgress");
					segment.m_LeftProgress = Child(g, "LeftProgress");
					segment.m_RightChapterNumber = Label(g, "RightNumber");
					segment.m_LeftChapterNumber = Label(g, "LeftNumber");
					segment.m_CurrentChapterStripe = Child(g, "CurrentStripe");
					segment.m_CurrentChapterStripe.SetActive(false);
					g.AddComponent<Button>();
					PersistentCall.Wire(g, segment, "GoToChapter");
				}
			},
			// A level's node: its button opens the level (MapNode wires it when it wakes).
			{ "Map/MapNode", g => MapNodeButton(g) },
			{ "Map/MapNodeViral", g => MapNodeButton(g).m_IsViralGate = true },
			// The end of the shipped levels on the map: a press says more are coming (the OK popup).
			{ "Map/ContentEndGate", g =>
				{
					ContentEndGate gate = g.AddComponent<ContentEndGate>();
					gate.TitleKey = "#ComingSoon_Title";
					gate.DescriptionKey = "#ComingSoon_Desc";
					g.AddComponent<Button>();
					PersistentCall.Wire(g, gate, "OnClick");
				}
			},
			{ "Map/ZoneDivider", g =>
				{
					ZoneDivider divider = g.AddComponent<ZoneDivider>();
					divider.LeftStencil = Child(g, "Left").AddComponent<MeshRenderer>();
					divider.LeftStencil.sharedMaterial = new Material((Shader)null);
					divider.RightStencil = Child(g, "Right").AddComponent<MeshRenderer>();
					divider.RightStencil.sharedMaterial = new Material((Shader)null);
				}
			},
			{ "Map/FtueDialog", g =>
				{
					UISimpleDialog dialog = g.AddComponent<UISimpleDialog>();
					dialog.m_TitleText = Label(g, "Title");
					dialog.m_BodyText = Label(g, "Body");
				}
			},
			// Max, the player's pet on the map.
			{ "Map/Max", g =>
				{
					Relationship max = g.AddComponent<Relationship>();
					max.m_Animator = g.AddComponent<Animator>();
					max.m_Animator.runtimeAnimatorController = Controllers.Max();
					max.m_NormalizedRunLeftStartTime = max.m_NormalizedRunRightStartTime = 0.5f;	// where his run clips reach full speed and begin to stop
					max.m_NormalizedRunLeftStopTime = max.m_NormalizedRunRightStopTime = 0.5f;
					max.m_SitCollider = Child(g, "Sit").AddComponent<BoxCollider>();
					max.m_FetchCollider = Child(g, "Fetch").AddComponent<BoxCollider>();
					max.m_FetchButtonTransform = Child(g, "FetchButton").transform;
					max.m_FetchBallTransform = Child(g, "FetchBall").transform;
					max.m_LevelsBeforeFetchEnables = 2;
					max.m_FetchBallPrefab = Resources.Load<GameObject>("Map/FetchBall");
					max.m_PickupBall = Resources.Load<GameObject>("Map/PickupBall");
					max.m_FallbackBonus = new RewardItem(zFriendFlixUser.GiftTypes.Coins, 10);
					// Petting him (strokes over where he sits) and the first scratch's reward.
					Character_Pet_Listener pet = max.m_SitCollider.gameObject.AddComponent<Character_Pet_Listener>();
					pet.m_Character = "max";
					pet.m_HitBoxOutTimeAllowed = 0.5f;
					max.m_SitCollider.gameObject.AddComponent<Character_Touch_Listener>().m_Character = "max";	// a tap on him
					max.m_ScratchRewardNames = new[] { "MapRewardLife1" };
					// The rubber-band prize: the app config's one reward for a losing streak of one to three rounds, in the one tier
					// (of fifty levels) that the map's levels reach.
					max.m_RubberBandSeparations = new[] { new Relationship.RubberBandLossRewardSeparation { m_MinMax = new[] { new Relationship.RubberBandLossRewardSeparation.RubberBandLossRewardSeparationMinMax { m_nMinimumLosses = 1, m_nMaximumLosses = 3 } } } };
				}
			},
			// The fetch bonus: the ball Max brings (tapped, then thrown), and the prize he leaves (tapped to collect).
			{ "Map/FetchBall", g =>
				{
					RewardBall ball = g.AddComponent<RewardBall>();
					ball.m_Collider = g.AddComponent<BoxCollider>();
					ball.m_ClickableGlow = Child(g, "Glow");
					GameObject model = Child(g, "Model");	// the animated model, whose clip's event reaches the ball through its listener
					ball.m_Animator = model.AddComponent<Animator>();
					ball.m_Animator.runtimeAnimatorController = Controllers.FetchBall();
					model.AddComponent<BallAnimationListener>();
					ball.m_NormalScale = 1f;
					ball.m_DraggingScale = 1f;
					ball.m_ThrowingScale = 1f;
					ball.m_SmoothingFrames = 5;
				}
			},
			{ "Map/PickupBall", g =>
				{
					PickupBall prize = g.AddComponent<PickupBall>();
					prize.m_Sprite = g.AddComponent<SpriteRenderer>();
					prize.m_Collider = g.AddComponent<BoxCollider>();
				}
			},
			// The chapters' zones (a zone a chapter, MapZoneConfig in the order of MapZoneType).
			{ "Map/MapZone_DogParkSmall", g => MapZone(g) },
			{ "Map/MapZone_DogParkLarge", g => MapZone(g) },
			// The puzzle state: its stage set, the puzzle board (PuzzleBoard below) and the cascade feedback.
			{ "pfr_puzzle", go =>
				{
					go.AddComponent<StageSet>();
					GameObject board = Child(go, "Puzzle");	// under the state's object, which also holds the board's view window
					PuzzleBoard(board);
					CascadeFeedbackController feedback = board.AddComponent<CascadeFeedbackController>();	// after the win flow, which hears the win first
					feedback.m_LowCascadeFeedback.feedbackMessageTextList = new List<string> { "#NiceMove_Low" };
					feedback.m_MedCascadeFeedback.feedbackMessageTextList = new List<string> { "#NiceMove_Med" };
					feedback.m_HighCascadeFeedback.feedbackMessageTextList = new List<string> { "#NiceMove_High" };
					feedback.m_BonusFeedback.feedbackMessageTextList = new List<string> { "#BonusMoves" };
				}
			},
			{ "Puzzle/Pieces/P1", go => Piece(go, 1) },
			{ "Puzzle/Pieces/P2", go => Piece(go, 2) },
			{ "Puzzle/Pieces/P3", go => Piece(go, 3) },
			{ "Puzzle/Pieces/P4", go => Piece(go, 4) },
			// The level set's special pieces (a match of four, or a T, makes one): a piece of the match's color, and the mod that
			// runs it (Puzzle/Mods/<mod type>). A square's is the parakeet (Parakeet below), which flies on its animator's state events.
			{ "Puzzle/Pieces/P1_RowClear", go => Piece(go, 1, CommonLevelSetRes.ePrefabTypes.P1_RowClear) },
			{ "Puzzle/Pieces/P1_ColumnClear", go => Piece(go, 1, CommonLevelSetRes.ePrefabTypes.P1_ColumnClear) },
			{ "Puzzle/Pieces/P1_AreaBomb", go => Piece(go, 1, CommonLevelSetRes.ePrefabTypes.P1_AreaBomb) },
			{ "Puzzle/Pieces/P2_RowClear", go => Piece(go, 2, CommonLevelSetRes.ePrefabTypes.P2_RowClear) },
			{ "Puzzle/Pieces/P2_ColumnClear", go => Piece(go, 2, CommonLevelSetRes.ePrefabTypes.P2_ColumnClear) },
			{ "Puzzle/Pieces/P2_AreaBomb", go => Piece(go, 2, CommonLevelSetRes.ePrefabTypes.P2_AreaBomb) },
			{ "Puzzle/Pieces/P3_RowClear", go => Piece(go, 3, CommonLevelSetRes.ePrefabTypes.P3_RowClear) },
			{ "Puzzle/Pieces/P3_ColumnClear", go => Piece(go, 3, CommonLevelSetRes.ePrefabTypes.P3_ColumnClear) },
			{ "Puzzle/Pieces/P3_AreaBomb", go => Piece(go, 3, CommonLevelSetRes.ePrefabTypes.P3_AreaBomb) },
			{ "Puzzle/Pieces/P4_RowClear", go => Piece(go, 4, CommonLevelSetRes.ePrefabTypes.P4_RowClear) },
			{ "Puzzle/Pieces/P4_ColumnClear", go => Piece(go, 4, CommonLevelSetRes.ePrefabTypes.P4_ColumnClear) },
			{ "Puzzle/Pieces/P4_AreaBomb", go => Piece(go, 4, CommonLevelSetRes.ePrefabTypes.P4_AreaBomb) },
			{ "Puzzle/Pieces/P1_Square", go => Parakeet(go, 1) },
			{ "Puzzle/Pieces/P2_Square", go => Parakeet(go, 2) },
			{ "Puzzle/Pieces/P3_Square", go => Parakeet(go, 3) },
			{ "Puzzle/Pieces/P4_Square", go => Parakeet(go, 4) },
			{ "Puzzle/Mods/PieceAITargeter", go => Mod<SPParakeet>(go, PuzzlePieceMod.eTypes.RadialAI) },
			{ "Puzzle/Mods/RowClear", go => Mod<SPLineClear>(go, PuzzlePieceMod.eTypes.RowClear) },
			{ "Puzzle/Mods/ColumnClear", go => Mod<SPLineClear>(go, PuzzlePieceMod.eTypes.ColumnClear) },
			{ "Puzzle/Mods/Bomb", go => Mod<SPAreaClear>(go, PuzzlePieceMod.eTypes.Bomb) },
			// A match of five's color bomb: a piece of no color, which merges with the piece it is swapped with.
			{ "Puzzle/Pieces/ColorBomb", go =>
				{
					PuzzlePiece piece = go.AddComponent<PuzzlePiece>();
					piece.m_PieceType = CommonLevelSetRes.ePrefabTypes.ColorBomb;
					piece.m_MatchingPieceType = PuzzlePiece.eMatchingPieceType.none;
					piece.m_MatchingType = PuzzlePiece.eMatchingTypes.matching;	// of no color: it matches none, and merges with the piece it is swapped with
					go.AddComponent<ObjectiveTracker>().m_Type = Objective.Types.ColorBomb;
				}
			},
			{ "Puzzle/Mods/ColorBomb", go => Mod<SPColorBomb>(go, PuzzlePieceMod.eTypes.ColorBomb) },
			{ "Puzzle/Mods/DoubleColorBomb", go => Mod<SPColorBomb>(go, PuzzlePieceMod.eTypes.DoubleColorBomb) },	// two swapped together
			{ "Puzzle/Mods/ReplaceColorBomb", go => Mod<SPColorBomb>(go, PuzzlePieceMod.eTypes.ReplaceColorBomb) },	// swapped with a special piece
			{ "Puzzle/MatchBorder", go =>
				{
					go.AddComponent<MeshFilter>();
					go.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
					PuzzleMatchBorder border = go.AddComponent<PuzzleMatchBorder>();
					border.m_HorizontalEdgeMesh = new Mesh();
					border.m_VerticalEdgeMesh = new Mesh();
					border.m_OutsideCornerMesh = new Mesh();
					border.m_InsideCornerMesh = new Mesh();
				}
			},
			{ "Puzzle/OutOfMovesPopup", go => go.AddComponent<UILeashDialog>().m_DialogType = UIDialogType.OutOfMoves },
			{ "Puzzle/PostRoundPopup", go => go.AddComponent<UILeashDialog>().m_DialogType = UIDialogType.PostRoundPopup },
			{ "Puzzle/PostGameFailPopup", go => go.AddComponent<UILeashDialog>().m_DialogType = UIDialogType.PostGameFail },
			{ "Puzzle/Powerups/Hammer", go =>
				{
					go.AddComponent<PuzzlePieceMod>().m_Type = PuzzlePieceMod.eTypes.FriendHammer;
					go.AddComponent<SPPowerupHammer>();
				}
			},
			// The in-game powerups' cameo (Puzzle/Cameos/<powerup>, CharacterCameoController plays it on the touched spot): Max,
			// whose clip's events hit the spot (the cameo's trigger) and end the cameo.
			{ "Puzzle/Cameos/Max", go =>
				{
					go.AddComponent<leash.game.characterCameo.CharacterCameoAnimation>();
					AnimatorController controller = new AnimatorController();
					controller.AddState("Cameo", 1.5f).AddEvent(0.5f, "SendCameoTriggerEvent").AddEvent(1.5f, "SendCameoCompleteEvent");
					go.AddComponent<Animator>().runtimeAnimatorController = controller;
				}
			},
			{ "Puzzle/UIScorePop", go => go.AddComponent<UIScorePop>() },
			// The piece effects' art: a cleared piece's FX and a selected piece's (tinted to the piece's FX color, the selection's
			// gone after a moment), and the pop of a cleared piece (ParticlePopManager bursts its particles in the piece's color).
			{ "Puzzle/FX/PieceClear", go => go.AddComponent<FxTintColor>().m_Renderers = new Renderer[] { go.AddComponent<MeshRenderer>() } },
			{ "Puzzle/FX/PieceSelect", go =>
				{
					go.AddComponent<FxTintColor>().m_Renderers = new Renderer[] { go.AddComponent<MeshRenderer>() };
					go.AddComponent<FxDisableAfterDelay>().delay = 0.5f;
				}
			},
			{ "Puzzle/FX/PiecePop", go =>
				{
					ParticlePop pop = go.AddComponent<ParticlePop>();
					pop.m_ParticleSystems = new List<ParticlePop.Systems> { new ParticlePop.Systems { m_System = Child(go, "Particles").AddComponent<ParticleSystem>(), m_Burst = 8 } };
				}
			},
			// The area bomb's board effect (its trigger effect's): its clip shakes the camera, then ends the effect.
			{ "Puzzle/FX/BombBoardEffect", go =>
				{
					go.AddComponent<BoardEffect>().m_Rows = new List<BoardEffect.TransformRow>();
					go.AddComponent<CameraShakeEventRaiser>();
					AnimatorController controller = new AnimatorController();
					controller.AddState("Play", 0.5f).AddEvent(0.1f, "RaiseCameraShakeEvent", floatParameter: 1f).AddEvent(0.5f, "AnimDone");
					go.AddComponent<Animator>().runtimeAnimatorController = controller;
				}
			},
			// UIGlobal's reward (doober): the icon of a gift that flies to its meter.
			{ "UI/Reward", go =>
				{
					UIDoober doober = go.AddComponent<UIDoober>();
					doober.m_Icon = Child(go, "Icon").AddComponent<Image>();
					doober.m_QuantityLabel = Label(go, "Quantity");
				}
			},
			// A row of the friends' leaderboard: rank, name and level; a friend's row has the life gift's button (Send, or
			// Cooldown with the time left until the friend can be gifted again).
			{ "UI/FriendsLeaderboardEntry", go =>
				{
					FriendsLeaderboardEntry entry = go.AddComponent<FriendsLeaderboardEntry>();
					entry.m_NameLabel = Label(go, "Name");
					entry.m_RankLabel = Label(go, "Rank");
					entry.m_LevelLabel = Label(go, "Level", "#LevelParameter");
					entry.m_SelfRoot = Child(go, "Self");
					entry.m_FriendRoot = Child(go, "Friend");
					entry.m_GiftComponent = Child(entry.m_FriendRoot, "Gift").AddComponent<UISendGiftButton>();
					entry.m_GiftComponent.m_giftingEnabled = DialogButton(entry.m_GiftComponent.gameObject, "Send", entry.m_GiftComponent, "GiftPressed");
					entry.m_GiftComponent.m_giftingDisabled = DialogButton(entry.m_GiftComponent.gameObject, "Cooldown", entry.m_GiftComponent, "CooldownPressed");
					entry.m_GiftComponent.m_cooldownTime = Label(entry.m_GiftComponent.m_giftingDisabled, "Time");
				}
			},
			{ "UI/FacebookIncentivizedSlideout", go => DialogButton(go, "Login", go.AddComponent<UIFacebookIncentivizedSlideout>(), "LoginToFacebook") },
			{ "UI/LeaderboardDivider", go => { } },
			// A friend's row in the ask for lives: the name and the checkmark of a friend chosen; a press toggles it.
			{ "UI/InviteFriendItem", go =>
				{
					UIInviteFriendItem item = go.AddComponent<UIInviteFriendItem>();
					StartScene.Set(item, "m_Checkmark", Child(go, "Checkmark"));
					StartScene.Set(item, "m_NameLabel", Label(go, "Name"));
					go.AddComponent<Button>();
					PersistentCall.Wire(go, item, "Toggle");
				}
			},
			// A message centre's row: what the friend sent and Fulfill (collect the life, or send the one asked for); once
			// fulfilled, its fulfilled group.
			{ "UI/FriendGift", go =>
				{
					UIFriendGift gift = go.AddComponent<UIFriendGift>();
					gift.descriptionLabel = Label(go, "Description");
					GameObject unfulfilled = Child(go, "Unfulfilled");
					gift.buttonLabel = Label(DialogButton(unfulfilled, "Fulfill", gift, "FulfillButtonClicked"), "Label");
					StartScene.Set(gift, "unfulfilledGroup", unfulfilled);
					GameObject fulfilled = Child(go, "Fulfilled");
					fulfilled.SetActive(false);
					StartScene.Set(gift, "fulfilledGroup", fulfilled);
				}
			},
			// A quest of the viral gate's quest pane (UIRecipe): locked, revealed, done, just done.
			{ "UI/QuestRecipe", go =>
				{
					UIRecipe recipe = go.AddComponent<UIRecipe>();
					recipe.m_Lock = Child(go, "Lock");
					recipe.m_Completed = Child(go, "Completed");
					recipe.m_CompletedPres = Child(go, "CompletedPres");
					recipe.m_Background = Child(go, "Background");
					recipe.m_DimBackground = Child(go, "DimBackground");
					recipe.m_Icon = Child(go, "Icon");
				}
			},
			{ "UI/HowToPlayEntry", go =>
				{
					HowToPlayEntry entry = go.AddComponent<HowToPlayEntry>();
					entry.m_Title = Label(go, "Title");
					entry.m_Content = Label(go, "Content");
				}
			},
			// A network's connect button in the settings: connects, or disconnects once connected.
			{ "UI/NetworkToggleButton", go =>
				{
					NetworkToggleButton button = go.AddComponent<NetworkToggleButton>();
					button.m_Label = Label(go, "Label");
					button.m_Image = go.AddComponent<Image>();
					button.m_ConnectString = "#Connect";
					button.m_DisconnectString = "#Disconnect";
					go.AddComponent<Button>();
					PersistentCall.Wire(go, button, "ButtonClicked");
				}
			},
			// The coin store's row of a coin pack: its title, coins and price, and its buy button.
			{ "UI/CoinStoreRow", go =>
				{
					UICoinIAP row = go.AddComponent<UICoinIAP>();
					StartScene.Set(row, "m_Title", Label(go, "Title"));
					StartScene.Set(row, "m_Quantity", Label(go, "Quantity"));
					StartScene.Set(row, "m_Price", Label(go, "Price"));
					StartScene.Set(row, "m_Icon", Child(go, "Icon").AddComponent<Image>());
					StartScene.Set(row, "m_PurchaseButton", DialogButton(go, "Buy", row, "BuyCoins").GetComponent<Button>());
				}
			},
			// The coin store's starter pack: its title, price and contents (a slot each for its coins and powerups), and Buy.
			{ "UI/StarterPack", go =>
				{
					leash.game.ui.iap.UIStarterPack pack = go.AddComponent<leash.game.ui.iap.UIStarterPack>();
					StartScene.Set(pack, "m_Title", Label(go, "Title"));
					StartScene.Set(pack, "m_PriceLabel", Label(go, "Price"));
					StartScene.Set(pack, "m_ItemContainer", Child(go, "Items").transform);
					StartScene.Set(pack, "m_ItemPrefab", Resources.Load<GameObject>("UI/StarterPackItem"));
					DialogButton(go, "Buy", pack, "HandleBuyButtonClicked");
				}
			},
			{ "UI/StarterPackItem", go =>
				{
					leash.game.ui.iap.UIStarterPackItem item = go.AddComponent<leash.game.ui.iap.UIStarterPackItem>();
					StartScene.Set(item, "m_Image", go.AddComponent<Image>());
					StartScene.Set(item, "m_Label", Label(go, "Count"));
				}
			},
			{ "UI/UpsellItem", go =>
				{
					UIUpsellItem item = go.AddComponent<UIUpsellItem>();
					item.m_Icon = go.AddComponent<Image>();
					item.m_Label = Label(go, "Count");
				}
			},
			// A pregame powerup's button on the pre-round popup: its icon and count, what shows in each of its states; a press
			// chooses it (or takes it back), or offers it for coins when the player has none.
			{ "UI/PreGamePowerupButton", go =>
				{
					PreGamePowerupButton button = go.AddComponent<PreGamePowerupButton>();
					button.m_Sprite = Child(go, "Icon").AddComponent<Image>();
					button.m_InventoryCount = Label(go, "Count");
					button.m_Highlight = Child(go, "Highlight");
					button.m_UnlockVFX = Child(go, "UnlockVFX");
					button.m_UnlockVFX.SetActive(false);
					button.m_ObjectsToEnable = new List<PreGamePowerupButton.EnableByState>();
					foreach (PreGamePowerupButton.State state in new[] { PreGamePowerupButton.State.locked, PreGamePowerupButton.State.purchaseable, PreGamePowerupButton.State.usable, PreGamePowerupButton.State.selected })
					{
						GameObject shown = Child(go, state.ToString());
						shown.SetActive(false);
						button.m_ObjectsToEnable.Add(new PreGamePowerupButton.EnableByState { state = state, m_ToEnable = new List<GameObject> { shown } });
					}
					go.AddComponent<Button>();
					PersistentCall.Wire(go, button, "OnPregamePowerupButtonClick");
				}
			},
			// What the loading screen shows (DialogManager names them): the level's pet intro on the way into a round (the
			// level's scene resources name it), and a tip on the way out of one (the dialog config's default tips).
			{ "UI/Loading/Intro_Max", go => { Child(go, "Pet").AddComponent<Image>(); Label(go, "Text").text = "#PetIntro_Max"; } },
			{ "UI/Loading/Tip_Moves", go => Label(go, "Text").text = "#Tip_Moves" },
			// The chase's prize panel (UIChaseDialog builds it in its collect root): the prize's title, a slot (icon and count)
			// for each of its gifts, and Collect.
			{ "UI/ChaseCollect", go =>
				{
					UIChaseCollectPopup collect = go.AddComponent<UIChaseCollectPopup>();
					collect.m_TitleLabel = Label(go, "Title");
					collect.m_Rewards = new GameObject[2];
					for (int i = 0; i < collect.m_Rewards.Length; i++)
					{
						collect.m_Rewards[i] = Child(go, "Reward" + i);
						collect.m_Rewards[i].AddComponent<Image>();
						Label(collect.m_Rewards[i], "Count");
					}
					DialogButton(go, "Collect", collect, "OnCollectClicked");
				}
			},
			{ "Puzzle/PieceDarken", go => { } },
			// The level set's Norman vent (IceBlock1): its sprite, hits label, animator and the bird's target.
			{ "Puzzle/Obstacles/IceBlock1", go =>
				{
					IceBlock vent = go.AddComponent<IceBlock>();
					vent.m_NormanSpriteContainer = Child(go, "Sprite");
					vent.m_NormanSpriteContainer.AddComponent<SpriteRenderer>();
					vent.m_HitsLabel = Child(go, "Hits").AddComponent<TMPro.TextMeshProUGUI>();
					vent.m_Animator = go.AddComponent<Animator>();
					vent.m_Animator.runtimeAnimatorController = Controllers.NormanVent();
					vent.m_BirdTarget = Child(go, "BirdTarget").transform;
					vent.m_VentOpenFlag = "open";
				}
			},
			// A cell of a conveyor belt (PuzzleLevelGameRes.m_ConveyorBelts, one for each turn): its scrolling strip.
			{ "Puzzle/Obstacles/ConveyorBelt", go =>
				{
					ConveyorBelt belt = go.AddComponent<ConveyorBelt>();
					GameObject strip = Child(go, "Strip");
					strip.AddComponent<MeshRenderer>().sharedMaterial = new Material();
					belt.scrollingElement = strip.AddComponent<scrolling_uvs>();
					belt.m_ScrollingUVs = new[] { belt.scrollingElement };
					belt.m_Animations = new Animation[0];
				}
			},
			// A transport's portal (PuzzleLevelGameRes.m_Portals, an in and an out for each colour): art alone.
			{ "Puzzle/Obstacles/Portal", go => { } },
			// The viper's head and a segment of its body (PuzzleLevelGameRes.m_ViperHead, m_ViperBody): art alone.
			{ "Puzzle/Obstacles/ViperHead", go => { } },
			{ "Puzzle/Obstacles/ViperBody", go => { } },
			// The level set's board background (built under the puzzle) and its tutorial finger: art alone.
			{ "Puzzle/BoardBackground", go => { } },
			{ "UI/FTUEFinger", go => { } },
			{ "Puzzle/PuzzleScene", go =>
				{
					ZEnvironment environment = go.AddComponent<ZEnvironment>();
					environment.m_SceneCamera = Child(go, "Camera").AddComponent<Camera>();
					// It faces the board's front (the puzzle lays its columns along -x), so they run left to right on the screen, from
					// 10 before the scene's centre, where the puzzle stands at the near plane's distance (CalculatePuzzleBoardUsingBGCamera).
					environment.m_SceneCamera.transform.localPosition = new Vector3(0, 0, 10);
					environment.m_SceneCamera.transform.localRotation = Quaternion.Euler(0, 180, 0);
					// The camera shakes on CameraShakeEvent: its animator's shake, from any state, then back to still.
					AnimatorController shake = new AnimatorController();
					AnimatorState still = shake.AddState("Still", 1f, true);
					AnimatorState shaking = shake.AddState("Shake", 0.5f);
					shake.AddAnyStateTransition(shaking).AddCondition(AnimatorConditionMode.If, 0, "shake");
					shaking.AddExitTimeTransition(still);
					environment.m_SceneCamera.gameObject.AddComponent<Animator>().runtimeAnimatorController = shake;
					environment.m_SceneCamera.gameObject.AddComponent<CameraShake>();
					environment.m_CenterAnchor = go.transform;
					// The scene's backdrop, behind the board: as wide and as high as the camera's view (on start and when the screen turns).
					GameObject backdrop = Child(go, "Backdrop");
					backdrop.transform.localPosition = new Vector3(0, 0, -10);
					backdrop.AddComponent<ScaleToFitCamera>().m_Camera = environment.m_SceneCamera;
					// The level's pet (level 1's, Max): his animator, the puzzle character and his own reactions.
					GameObject max = Child(go, "Max");
					max.AddComponent<Animator>();
					Puzzle_Character character = max.AddComponent<Puzzle_Character>();
					character.m_Character = Puzzle_Character.Character.Max;
					character.m_ObjectiveProgressInfo = new Puzzle_Character.ObjectiveProgressInfo();
					character.m_SpecialCollectionPercentages = new float[0];
					character.m_StartLevelMusic = string.Empty;
					max.AddComponent<Puzzle_Character_Max>();
					// Where he stands, below the board, and his touch box: a tap on him.
					max.transform.localPosition = new Vector3(0, -3, 0);
					max.AddComponent<BoxCollider>().size = new Vector3(2, 2, 1);
					max.AddComponent<Character_Touch_Listener>().m_Character = "max";
				}
			},
			// The scene of a level taller than its view: the region the board may take (the environment's corners, wide of the
			// view), so a clipped board scrolls.
			{ "Puzzle/PuzzleScene_Tall", go =>
				{
					Table["Puzzle/PuzzleScene"](go);
					ZEnvironment environment = go.GetComponent<ZEnvironment>();
					environment.m_PuzzleTopLeft = Child(go, "PuzzleTopLeft").transform;
					environment.m_PuzzleTopLeft.localPosition = new Vector3(100, 100, 0);
					environment.m_PuzzleTopRight = Child(go, "PuzzleTopRight").transform;
					environment.m_PuzzleTopRight.localPosition = new Vector3(-100, 100, 0);
					environment.m_PuzzleBottomLeft = Child(go, "PuzzleBottomLeft").transform;
					environment.m_PuzzleBottomLeft.localPosition = new Vector3(100, -100, 0);
					environment.m_PuzzleBottomRight = Child(go, "PuzzleBottomRight").transform;
					environment.m_PuzzleBottomRight.localPosition = new Vector3(-100, -100, 0);
				}
			},
			// The scene of the level that introduces Chloe (its level data names it): Chloe in Max's place, her puzzle
			// character and her own reactions (her mesh's sorting when the round runs out of moves).
			{ "Puzzle/PuzzleScene_Chloe", go =>
				{
					Table["Puzzle/PuzzleScene"](go);
					UnityEngine.Object.DestroyImmediate(go.transform.Find("Max").gameObject);
					GameObject chloe = Child(go, "Chloe");
					chloe.AddComponent<Animator>();
					Puzzle_Character character = chloe.AddComponent<Puzzle_Character>();
					character.m_Character = Puzzle_Character.Character.Chloe;
					character.m_ObjectiveProgressInfo = new Puzzle_Character.ObjectiveProgressInfo();
					character.m_SpecialCollectionPercentages = new float[0];
					character.m_StartLevelMusic = string.Empty;
					Puzzle_Character_Chloe own = chloe.AddComponent<Puzzle_Character_Chloe>();
					own.m_ChloeGameObjectRef = Child(chloe, "Mesh");
					own.m_ChloeGameObjectRef.AddComponent<MeshRenderer>();
					// Where she stands (Max's place) and her touch box.
					chloe.transform.localPosition = new Vector3(0, -3, 0);
					chloe.AddComponent<BoxCollider>().size = new Vector3(2, 2, 1);
					chloe.AddComponent<Character_Touch_Listener>().m_Character = "chloe";
				}
			},
			{ "Puzzle/GameHUD", go =>
				{
					UIGameHUD hud = go.AddComponent<UIGameHUD>();
					hud.m_AnchorPuzzleTopRight = Child(go, "TopRight").transform;
					hud.m_AnchorPuzzleTopRight.localPosition = new Vector3(4, 4, -2.8f);	// on the canvas, 12.8 before the scene camera
					hud.m_AnchorPuzzleBottomLeft = Child(go, "BottomLeft").transform;
					hud.m_AnchorPuzzleBottomLeft.localPosition = new Vector3(-4, -4, -2.8f);
					hud.m_UnityMoves = Child(go, "Moves").AddComponent<TMPro.TextMeshProUGUI>();
					hud.m_MovesBoughtFX = Child(go, "MovesBoughtFX");	// shown when moves are bought (the out-of-moves offer)
					hud.m_Powerups = new List<Transform>();
					for (int i = 0; i < 5; i++)
					{
						hud.m_Powerups.Add(Child(go, "Powerup" + i).transform);
					}
					hud.m_PowerupPrefab = Resources.Load<GameObject>("Puzzle/UIPowerup");
					// The pause button: the round paused under the pause menu.
					Child(go, "Pause").AddComponent<Button>();
					PersistentCall.Wire(go.transform.Find("Pause").gameObject, hud, "PauseGame");
					// The objectives' list (animated in at the round's start) and its goal slots (a slot an objective but the
					// score's): an icon, a check mark and the count left.
					hud.m_ObjectiveListAnimator = Child(go, "Goals").AddComponent<Animator>();
					hud.m_Goals = new UIObjectiveHUD[3];
					for (int i = 0; i < hud.m_Goals.Length; i++)
					{
						GameObject slot = Child(hud.m_ObjectiveListAnimator.gameObject, "Goal" + i);
						slot.SetActive(false);
						hud.m_Goals[i] = slot.AddComponent<UIObjectiveHUD>();
						hud.m_Goals[i].m_ObjectiveIcon = Child(slot, "Icon");
						hud.m_Goals[i].m_ObjectiveIcon.AddComponent<Image>();
						hud.m_Goals[i].m_CheckMark = Child(slot, "CheckMark");
						hud.m_Goals[i].m_Text = Label(slot, "Count");
					}
					hud.m_ObjectiveTarget = System.Array.ConvertAll(hud.m_Goals, g => g.m_ObjectiveIcon.transform);	// where a collected piece flies
					// The score (UIGameHUD builds it with the objectives) and the meter's marker of each star score.
					hud.m_ScoreObjectivePrefab = Resources.Load<GameObject>("Puzzle/ScoreObjective");
					hud.m_ScoreObjectivePosition = Child(go, "ScorePosition").transform;
					hud.m_StarMarkers = new UIMeterMarker[3];
					for (int i = 0; i < hud.m_StarMarkers.Length; i++)
					{
						hud.m_StarMarkers[i] = Child(go, "StarMarker" + i).AddComponent<UIMeterMarker>();
						hud.m_StarMarkers[i].m_FillingImage = Child(hud.m_StarMarkers[i].gameObject, "Fill").AddComponent<Image>();
						hud.m_StarMarkers[i].m_ActivateVX = Child(hud.m_StarMarkers[i].gameObject, "Star");
						hud.m_StarMarkers[i].m_ActivateVX.SetActive(false);
					}
					// An Orange Throne level's banked moves and carrots, shown in place of the powerups on its levels.
					GameObject banked = Child(go, "BankedMoves");
					banked.SetActive(false);
					banked.AddComponent<UIHUDBankedMoves>().m_MovesLabel = Label(banked, "Moves");
					GameObject carrots = Child(go, "Carrots");
					carrots.SetActive(false);
					UIHUDCarrots carrotMeter = carrots.AddComponent<UIHUDCarrots>();
					carrotMeter.m_CarrotSlider = Child(carrots, "Slider");
					carrotMeter.m_Fill = carrotMeter.m_CarrotSlider.AddComponent<Slider>();
					carrotMeter.m_Label = Label(carrots, "Count");
					carrotMeter.m_NextTier = Label(carrots, "NextTier");
					carrots.AddComponent<Button>();
					PersistentCall.Wire(carrots, carrotMeter, "OnCarrotsClicked");
					hud.m_ShowForOrangeThroneLevel = new List<GameObject> { banked, carrots };
					hud.m_HideForOrangeThroneLevel = new List<GameObject>(hud.m_Powerups.ConvertAll(t => t.gameObject));
					GameObject wave = Child(go, "WaveGoal");
					wave.SetActive(false);
					hud.m_WaveGoal = wave.AddComponent<UIObjectiveHUD>();
					hud.m_WaveGoal.m_ObjectiveIcon = Child(wave, "Icon");
					hud.m_WaveGoal.m_ObjectiveIcon.AddComponent<Image>();
					hud.m_WaveGoal.m_CheckMark = Child(wave, "CheckMark");
					hud.m_WaveGoal.m_Text = Label(wave, "Count");
					// The low-moves alert: its prefab built under its marker while few moves are left.
					hud.m_MoveAlert = Child(go, "MoveAlert").AddComponent<UIPrefabHelper>();
					hud.m_MoveAlert.prefabMarkers.Add(new UIPrefabMarker { m_Prefab = Resources.Load<GameObject>("Puzzle/MovesAlert"), m_Marker = Child(hud.m_MoveAlert.gameObject, "Marker") });
				}
			},
			{ "Puzzle/MovesAlert", go => { } },	// the low-moves alert's art (blank here)
			// The HUD's score: it counts up to the round's score.
			{ "Puzzle/ScoreObjective", go => (go.AddComponent<UIScoreObjectiveHUD>().m_CurrentScoreLabel = Child(go, "Score").AddComponent<TMPro.TextMeshProUGUI>()).text = "0" },
			// The round's objective shown at its start (UIObjectiveBanner): the goal's text, gone after its time on screen.
			{ "Puzzle/ObjectiveBanner", go =>
				{
					UIObjectiveBanner banner = go.AddComponent<UIObjectiveBanner>();
					banner.m_Objective = Child(go, "Objective").transform;
					banner.m_IconAnchor = Child(go, "Icon").AddComponent<Image>();
					banner.m_TimeOnScreen = 2f;
					Connector(go, "Goal", UIConnector.eProcesses.LevelObjective);
					go.AddComponent<Button>();
					PersistentCall.Wire(go, banner, "ObjectiveClicked");
				}
			},
			// A HUD powerup slot (UIGameHUD fills one per in-round powerup): its button's press is the powerup's.
			{ "Puzzle/UIPowerup", go =>
				{
					go.AddComponent<UIPowerup>().m_PulseRoot = Child(go, "PulseRoot").transform;
					go.AddComponent<Button>();
					PersistentCall.Wire(go, go.AddComponent<UIPowerupButton>(), "ButtonPressed");
				}
			},
			// An in-round powerup's activation screen (Powerups.json's m_PresActivationScreen, built while the player picks its
			// target): the powerup's icon and description, and Cancel, which takes the powerup back.
			{ "Puzzle/PowerupActivation", go =>
				{
					UIPowerupActivationScreen screen = go.AddComponent<UIPowerupActivationScreen>();
					screen.m_Label = Label(go, "Description");
					screen.m_CancelButton = CommandButton(go, "Cancel", "powerup cancel").gameObject;
					screen.m_IconObjects = new[]
					{
						new UIPowerupActivationScreen.PowerupIconObject { id = "#Powerup_Friend_Title", icon = Child(go, "Hammer") },
						new UIPowerupActivationScreen.PowerupIconObject { id = "#Powerup_Row_Column_Clear", icon = Child(go, "RowColumnClear") },
					};
				}
			},
			// The Orange Throne's map (entered from the map HUD's event button): the event's levels as nodes on its spline, its
			// camera, its own UI manager and the map HUD.
			{ "pfr_OrangeThroneMap", g =>
				{
					g.AddComponent<StageSet>();
					OrangeThroneMap map = g.AddComponent<OrangeThroneMap>();
					map.m_Animator = g.AddComponent<Animator>();
					map.m_Animator.runtimeAnimatorController = Controllers.OrangeThroneMap();
					map.m_Camera = Child(g, "Camera").AddComponent<Camera>();
					map.m_RibbonRoot = Child(g, "Ribbon");
					map.m_RibbonMaterial = new Material((Shader)null);
					map.m_RibbonSpacing = 0.5f;
					map.m_RibbonWidth = 1f;
					map.m_RibbonUVMultiplier = 1f;
					map.m_SparkTravelSpeed = 1f;
					map.m_JiggleAnimation = new AnimationCurve();
					map.m_UIRoot = Child(g, "Nodes").transform;
					map.m_SplinePoints = new Transform[3];
					for (int i = 0; i < map.m_SplinePoints.Length; i++)
					{
						map.m_SplinePoints[i] = Child(g, "Spline" + i).transform;
						map.m_SplinePoints[i].localPosition = new Vector3(0, 8f - 8f * i, 0);
					}
					map.m_MapNodePrefab = Resources.Load<GameObject>("Map/MapNode");
					map.m_UIManagerPrefab = Resources.Load<GameObject>("Map/UIManager").GetComponent<UIManager>();
					map.m_HudPrefab = Resources.Load<GameObject>("Map/MapHUD");
					map.m_TreasureChestTransform = Child(g, "Chest").transform;
				}
			},
			{ "pfr_restarttransition", g => { g.AddComponent<StageSet>(); g.AddComponent<RestartState>(); } },
			// The sync state (a low-memory device on its way to the map): saves, then goes on to the stage's next state.
			{ "pfr_Sync", g => { g.AddComponent<StageSet>().m_NextState = leash.game.state.eStates.map; g.AddComponent<global::Sync>(); } },
		};

		// A local notification as the prefab serializes it: the game's title over its text, no reward.
		private static zLocalNotification.Notification Notification(string id, zLocalNotification.Notification.eEvent when, float hoursLater)
		{
			return new zLocalNotification.Notification
			{
				m_ID = id, m_TitleAndroid = "#Game_Title", m_Msg = "#Notification_" + id, m_TickerAndroid = "#Notification_" + id, m_Event = when,
				m_MinHoursLater = hoursLater, m_Enabled = true, m_ExcludedIDs = new List<string>(), m_Qualifications = new List<string>(),
				m_Rewards = new RewardSet(new List<RewardItem>()), m_ThrottleCap = new zLocalNotification.ThrottleCap(),
				m_NerfReward = new zLocalNotification.NerfedReward(), m_OverrideRewards = new List<zLocalNotification.QualifiedRewardSet>(),
			};
		}

		// The prefabs of UIGlobal.m_AllUIPopupsAndScreens, by dialog type (loaded from "UI/<type>").
		public static readonly Dictionary<UIDialogType, Action<GameObject>> Dialogs = new Dictionary<UIDialogType, Action<GameObject>>
		{
			{ UIDialogType.DebugHUD, go => { } },
			// No network (UIGlobal shows it when a download needs the network): Retry tries again, Cancel gives up; on a
			// carrier's network not yet allowed, Enable allows it.
			{ UIDialogType.PromptNoNetwork, go =>
				{
					UINetworkLost prompt = go.AddComponent<UINetworkLost>();
					Label(go, "Title").text = "#UI_ConnectionRequiredTitle";
					Label(go, "Description").text = "#UI_ConnectionRequiredDesc";
					DialogButton(go, "Retry", prompt, "OnRetry");
					DialogButton(go, "Cancel", prompt, "OnCancel");
				}
			},
			{ UIDialogType.PromptEnableCellular, go =>
				{
					UINetworkLost prompt = go.AddComponent<UINetworkLost>();
					Label(go, "Title").text = "#UI_ConnectionRequiredTitle";
					DialogButton(go, "Enable", prompt, "OnEnableCellular");
					DialogButton(go, "Cancel", prompt, "OnCancel");
				}
			},
			// The app's update (forced, or suggested with Later): Update goes to the app store.
			{ UIDialogType.UpdateRequired, go =>
				{
					UIAppUpdate update = go.AddComponent<UIAppUpdate>();
					update.m_TitleText = Label(go, "Title");
					update.m_UpdateText = Label(go, "Text");
					update.m_NonIncentivizedObject = Child(go, "NonIncentivized");
					update.m_ForceUpdate = Child(go, "Forced");
					CommandButton(update.m_ForceUpdate, "Update", "appupdatepopup_confirm");
					update.m_SuggestUpdate = Child(go, "Suggested");
					CommandButton(update.m_SuggestUpdate, "Update", "appupdatepopup_confirm");
					CommandButton(update.m_SuggestUpdate, "Later", "appupdatepopup_later");
					update.m_cancelButton = Child(go, "Cancel");
				}
			},
			// A file the game needs is missing, or a save failed: Close.
			{ UIDialogType.FilesMissing, go => DialogButton(go, "Close", go.AddComponent<UIMissingFiles>(), "Close") },
			{ UIDialogType.FileSaveFailed, go =>
				{
					Label(go, "Title").text = "#Save_Game_Problem_Title";
					Label(go, "Description").text = "#Save_Game_Problem_Desc";
					DialogButton(go, "Close", go.AddComponent<UIFileSaveFailed>(), "Close");
				}
			},
			{ UIDialogType.OKPopup, go =>
				{
					UILeashDialog popup = go.AddComponent<UILeashDialog>();
					popup.m_DialogType = UIDialogType.OKPopup;
					UISystemDialog dialog = go.AddComponent<UISystemDialog>();
					dialog.m_Title = Label(go, "Title");
					dialog.m_Description = Label(go, "Description");
					DialogButton(go, "OK", popup, "CloseDialog");
				}
			},
			{ UIDialogType.SmallTwoButtonDialog, go =>
				{
					ScreenDialog dialog = go.AddComponent<ScreenDialog>();
					dialog.m_DialogType = UIDialogType.SmallTwoButtonDialog;
					dialog.m_DialogTitle = Label(go, "Title");
					dialog.m_DialogText = Label(go, "Text");
					dialog.m_DialogChoiceBox = Child(go, "Choices");
					dialog.m_CancelButton = Child(go, "Cancel");
					for (int i = 0; i < 2; i++)
					{
						GameObject button = Child(dialog.m_DialogChoiceBox, "Choice" + i);
						button.AddComponent<Button>();
						Label(button, "Label");
						PersistentCall.Wire(button, dialog, "DoDialogChoice", i);	// the choice, then the dialog closed
						PersistentCall.Wire(button, dialog, "CloseDialog");
					}
				}
			},
			{ UIDialogType.ConfirmationDialog, go =>
				{
					UIConfirmationDialog dialog = go.AddComponent<UIConfirmationDialog>();
					dialog.m_DialogType = UIDialogType.ConfirmationDialog;
					dialog.m_Title = Label(go, "Title").gameObject;
					dialog.m_Description = Label(go, "Description").gameObject;
					// Its answers: Yes and No.
					foreach (bool accepted in new[] { true, false })
					{
						GameObject answer = Child(go, accepted ? "Yes" : "No");
						answer.AddComponent<Button>();
						PersistentCall.Wire(answer, dialog, "OnConfirmationButtonClicked", accepted);
					}
				}
			},
			{ UIDialogType.PleaseRateDialog, go =>
				{
					PleaseRate rate = go.AddComponent<PleaseRate>();
					rate.m_DialogType = UIDialogType.PleaseRateDialog;
					rate.m_Message = Child(go, "Message").AddComponent<InputField>();
					rate.m_Email = Child(go, "Email").AddComponent<InputField>();
				}
			},
			// The settings' help centre (How to Play) and info (About, the usage sharing switch), each closed by Close.
			{ UIDialogType.HelpCenter, go =>
				{
					UIHelpCenter help = go.AddComponent<UIHelpCenter>();
					help.m_DialogType = UIDialogType.HelpCenter;
					DialogButton(go, "HowToPlay", help, "HowToPlay");
					UrlButton<UISupportButton>(go, "Support", "https://support.example.com/pets");
					DialogButton(go, "Close", help, "CloseDialog");
				}
			},
			// A map chest's popup (UITreasurePopup): its title and description (locked or earned), the stars it needs, a slot per
			// reward with its doober and count; Collect, once earned, gives them, Close closes it.
			{ UIDialogType.MapRewardPopup, go =>
				{
					UITreasurePopup popup = go.AddComponent<UITreasurePopup>();
					popup.m_DialogType = UIDialogType.MapRewardPopup;
					popup.m_Locked = Child(go, "Locked");
					popup.m_Unlocked = Child(go, "Unlocked");
					popup.m_TitleLabel = Label(go, "Title");
					popup.m_DescriptionLabel = Label(go, "Description");
					popup.m_StarsGroup = Child(go, "Stars");
					popup.m_StarsLabel = Label(popup.m_StarsGroup, "Count", "#Treasure_Stars");
					popup.m_Rewards = new[] { Child(go, "Reward0"), Child(go, "Reward1") };
					popup.m_RewardLabels = new[] { Label(popup.m_Rewards[0], "Count"), Label(popup.m_Rewards[1], "Count") };
					UIButtonZ collect = CommandButton(go, "Collect", "treasurepopupcollect");
					popup.m_AcceptButton = collect.GetComponent<Button>();
					popup.m_AcceptButtonAnimator = collect.gameObject.AddComponent<Animator>();
					CommandButton(go, "Close", "treasurepopupok");
					StartScene.Set(popup, "m_TitleLockedKeys", new[] { "#Treasure_Title_Locked" });
					StartScene.Set(popup, "m_TitleUnlockedKeys", new[] { "#Treasure_Title_Unlocked" });
					StartScene.Set(popup, "m_DescriptionLockedKeys", new[] { "#Treasure_Desc_Locked" });
					StartScene.Set(popup, "m_DescriptionUnlockedKeys", new[] { "#Treasure_Desc_Unlocked" });
				}
			},
			{ UIDialogType.HowToPlay, go =>
				{
					HowToPlayBuilder howTo = go.AddComponent<HowToPlayBuilder>();
					howTo.m_DialogType = UIDialogType.HowToPlay;
					GameObject entries = new GameObject("Entries", typeof(RectTransform));
					entries.transform.SetParent(go.transform, false);
					howTo.m_Parent = (RectTransform)entries.transform;
					howTo.m_EntryPrefab = Resources.Load<GameObject>("UI/HowToPlayEntry");
					howTo.m_Infos = new List<HowToPlayBuilder.HowToPlayInfo>
					{
						new HowToPlayBuilder.HowToPlayInfo { m_TitleText = "#HowToPlay_Match_Title", m_ContentText = "#HowToPlay_Match" },
						new HowToPlayBuilder.HowToPlayInfo { m_MinLevel = 7, m_TitleText = "#Powerup_Friend_Title", m_ContentText = "#Powerup_Hammer_Desc" },	// once the hammer unlocks
					};
					DialogButton(go, "Close", howTo, "CloseDialog");
				}
			},
			{ UIDialogType.InfoAbout, go =>
				{
					UIInfoAbout info = go.AddComponent<UIInfoAbout>();
					info.m_DialogType = UIDialogType.InfoAbout;
					info.EnableUsageSharingKey = "#EnableUsageSharing";
					info.DisableUsageSharingKey = "#DisableUsageSharing";
					info.m_UsageSharingLabel = Label(DialogButton(go, "UsageSharing", info, "DisableUsageSharing"), "Label");
					DialogButton(go, "About", info, "About");
					TMPro_LocalizedLabel version = Label(go, "Version", "#About_Version");
					version.gameObject.AddComponent<FormatWithVersionNumber>().m_Text = version;
					TMPro_LocalizedLabel player = Label(go, "PlayerID", "#About_PlayerID");
					player.gameObject.AddComponent<FormatWithPlayerID>().m_Text = player;
					UrlButton<UIUrlButton>(go, "Privacy", "https://www.example.com/pets/privacy");
					DialogButton(go, "Close", info, "CloseDialog");
				}
			},
			{ UIDialogType.About, go =>
				{
					UILeashDialog about = go.AddComponent<UILeashDialog>();
					about.m_DialogType = UIDialogType.About;
					DialogButton(go, "Close", about, "CloseDialog");
				}
			},
			{ UIDialogType.DisableUsageSharing, go =>
				{
					UIDisableUsageSharing sharing = go.AddComponent<UIDisableUsageSharing>();
					sharing.m_DialogType = UIDialogType.DisableUsageSharing;
					sharing.EnableLabels = Label(go, "Enable").gameObject;
					sharing.DisableLabels = Label(go, "Disable").gameObject;
					DialogButton(go, "Toggle", sharing, "ToggleTelemetry");
					DialogButton(go, "Cancel", sharing, "Cancel");
				}
			},
			{ UIDialogType.IAPGiftBundleConfirm, go =>
				{
					UIIAPGiftConfirmation gifts = go.AddComponent<UIIAPGiftConfirmation>();
					gifts.m_DialogType = UIDialogType.IAPGiftBundleConfirm;
					gifts.m_RewardAnchor = Child(go, "Rewards").transform;
				}
			},
			// The lives popup (the map HUD's hearts; out of lives): the next life's timer, Refill for coins, Facebook's connect
			// (logged out), Ask friends (logged in; once asked, Cooldown says when it can ask again) and Close.
			{ UIDialogType.NoMoreLivesPopup, go =>
				{
					UINoMoreLivesPopupNew lives = go.AddComponent<UINoMoreLivesPopupNew>();
					lives.m_DialogType = UIDialogType.NoMoreLivesPopup;
					Connector(go, "Timer", UIConnector.eProcesses.LivesTimerUpdated).m_UpdateRate = 1f;	// the time to the next life, each second
					StartScene.Set(lives, "m_GetLivesTitle", Label(go, "Title"));
					StartScene.Set(lives, "m_GetLivesText", "#Get_More_Lives");
					StartScene.Set(lives, "m_RefillButton", DialogButton(go, "Refill", lives, "BuyRefill"));
					StartScene.Set(lives, "m_FacebookConnectButton", DialogButton(go, "Facebook", lives, "OnFacebookConnectButtonClicked"));
					UICooldownButtonController ask = Child(go, "AskFriends").AddComponent<UICooldownButtonController>();
					StartScene.Set(ask, "m_ObjectForReadyState", DialogButton(ask.gameObject, "Ask", lives, "AskFriends"));
					StartScene.Set(ask, "m_ObjectForCooldownState", DialogButton(ask.gameObject, "Cooldown", ask, "ShowCooldownDialog"));
					StartScene.Set(lives, "m_AskFriendsButton", ask);
					DialogButton(go, "Close", lives, "OnCancelClicked");
				}
			},
			// Asking friends for lives (the lives popup's Ask): a row for each friend (its checkmark toggled by its press), the
			// select-all checkmark and its button, Send (the friends chosen) and Close.
			{ UIDialogType.AskForLives, go =>
				{
					UIInviteFriends ask = go.AddComponent<UIInviteFriends>();
					ask.m_DialogType = UIDialogType.AskForLives;
					ask.friendGiftPrefab = Resources.Load<GameObject>("UI/InviteFriendItem");
					ask.grid = Child(go, "Grid");
					ask.title = Label(go, "Title");
					ask.selectAllCheckmark = Child(DialogButton(go, "SelectAll", ask, "OnSelectAll"), "Checkmark").AddComponent<Image>();
					ask.sendAllButton = DialogButton(go, "Send", ask, "SendAllInvites");
					DialogButton(go, "Close", ask, "CloseDialog");
				}
			},
			// The message centre (the map HUD's mail): a row for each gift or ask friends sent (UIFriendGift), or the no
			// messages group; logged out, Facebook's login; logged in, the invites (Facebook, SMS, e-mail); Close.
			{ UIDialogType.MessageCenter, go =>
				{
					UIReceiveAppRequests messages = go.AddComponent<UIReceiveAppRequests>();
					messages.m_DialogType = UIDialogType.MessageCenter;
					messages.friendGiftPrefab = Resources.Load<GameObject>("UI/FriendGift");
					messages.grid = Child(go, "Grid");
					messages.noMessagesGroup = Child(go, "NoMessages");
					messages.facebookConnectObjects = Child(go, "FacebookConnect");
					messages.loginGroup = Child(go, "LoginGroup");
					DialogButton(messages.loginGroup, "Login", messages, "FacebookLoginButtonClicked");
					messages.inviteGroup = Child(go, "InviteGroup");
					DialogButton(messages.inviteGroup, "Facebook", messages, "OnInviteFBClicked");
					DialogButton(messages.inviteGroup, "SMS", messages, "OnInviteSMSClicked");
					DialogButton(messages.inviteGroup, "Email", messages, "OnInviteEMailClicked");
					messages.m_Title = Label(go, "Title");
					DialogButton(go, "Close", messages, "CloseDialog");
				}
			},
			// The coin store (the coin meter's button), and its contextual form (a spend short of coins): the starter pack on
			// offer, a row for each coin pack for sale, the offer wall's button (its panel shown while the offer wall is) and the
			// ads panel; Close.
			{ UIDialogType.CoinStore, go => CoinStore(go, UIDialogType.CoinStore) },
			{ UIDialogType.ContextualCoinStore, go => CoinStore(go, UIDialogType.ContextualCoinStore) },
			// A purchase's result: its success or its failure (and why), closed by OK.
			{ UIDialogType.PurchaseConfirmation, go =>
				{
					UIPurchaseConfirmDialog result = go.AddComponent<UIPurchaseConfirmDialog>();
					result.m_DialogType = UIDialogType.PurchaseConfirmation;
					result.m_SuccessRoot = Child(go, "Success");
					result.m_FailureRoot = Child(go, "Failure");
					result.m_FailureMessageLabel = Label(result.m_FailureRoot, "Message");
					DialogButton(go, "OK", result, "CloseDialog");
				}
			},
			// The map HUD's upsell: its offer's name, discount, time left and contents, and Purchase (sold) or Collect (free).
			{ UIDialogType.UpsellDialog, go =>
				{
					UIUpsellDialog upsell = go.AddComponent<UIUpsellDialog>();
					upsell.m_DialogType = UIDialogType.UpsellDialog;
					upsell.m_PromotionNameLabel = Label(go, "Name");
					upsell.m_DiscountObj = Child(go, "Discount");
					upsell.m_DiscountLabel = Label(upsell.m_DiscountObj, "Label");
					upsell.m_RemainingTimeLabel = Label(go, "Time");
					upsell.m_ItemContainer = Child(go, "Items").transform;
					upsell.m_ItemPrefab = Resources.Load<GameObject>("UI/UpsellItem");
					upsell.m_PurchaseBtn = DialogButton(go, "Purchase", upsell, "PurchaseUpsell");
					upsell.m_PriceLabel = Label(upsell.m_PurchaseBtn, "Price");
					upsell.m_CollectBtn = DialogButton(go, "Collect", upsell, "CollectUpsell");
					DialogButton(go, "Close", upsell, "CancelDialog");
				}
			},
			{ UIDialogType.Coppa, go =>
				{
					UICoppaPopup coppa = go.AddComponent<UICoppaPopup>();
					coppa.m_DialogType = UIDialogType.Coppa;
					coppa.m_ButtonEnabled = Child(go, "Accept");
					coppa.m_ButtonEnabled.AddComponent<Button>();
					PersistentCall.Wire(coppa.m_ButtonEnabled, coppa, "OnAccept");
					coppa.m_ButtonDisabled = Child(go, "AcceptDisabled");
					Slider age = Child(go, "AgeSlider").AddComponent<Slider>();
					age.maxValue = 99f;
					age.wholeNumbers = true;
					PersistentCall.Wire(age.gameObject, coppa, "OnSliderChange");
					coppa.m_ButtonAnimator = coppa.m_ButtonEnabled.AddComponent<Animator>();
					coppa.m_AgeLabel = Label(go, "Age");
					coppa.m_AgeLabel.text = "#String_Parameter";	// its key: the age slid to
				}
			},
			{ UIDialogType.ScreenWipe, go =>
				{
					LoadingScreen loading = go.AddComponent<LoadingScreen>();
					loading.ChildRoot = Child(go, "ChildRoot");
					UIScreenWipe wipe = Child(go, "Wipe").AddComponent<UIScreenWipe>();
					wipe.m_FadeElement = Child(wipe.gameObject, "Fade").AddComponent<Image>();
				}
			},
			{ UIDialogType.LoadingBar, go =>
				{
					LoadingBar bar = go.AddComponent<LoadingBar>();
					bar.m_Fill = Child(go, "Fill").AddComponent<Image>();
				}
			},
			// A credit given to the player (surfaced on the map): Claim closes it, which accepts the credit.
			{ UIDialogType.CreditConfirm, go =>
				{
					UICreditConfirmation credit = go.AddComponent<UICreditConfirmation>();
					credit.m_DialogType = UIDialogType.CreditConfirm;
					// Its title (a key of the gift's type), the credit's message, the amount and where the gift's doober sits.
					credit.m_Title = Label(go, "Title").gameObject;
					credit.m_Description = Label(go, "Description").gameObject;
					credit.m_AmountParent = Child(go, "Amount");
					credit.m_AmountLabel = Child(credit.m_AmountParent, "Label");
					credit.m_AmountLabel.AddComponent<Text>();
					credit.m_RewardAnchor = Child(go, "Reward").transform;
					credit.m_NoQuantityRewardAnchor = Child(go, "RewardNoQuantity").transform;
					DialogButton(go, "Claim", credit, "CloseDialog");
				}
			},
			// The pre-round popup of the selected level (map): its title (Level N), its stars, its goal's icon, Play, which starts the puzzle, and Close.
			{ UIDialogType.PreRoundPopup, go =>
				{
					UIPrePostGame popup = go.AddComponent<UIPrePostGame>();
					popup.m_DialogType = UIDialogType.PreRoundPopup;
					popup.m_StarsOff = new List<GameObject>();
					popup.m_StarsOn = new List<GameObject>();
					for (int i = 0; i < 3; i++)
					{
						popup.m_StarsOff.Add(Child(go, "StarOff" + i));
						popup.m_StarsOn.Add(Child(go, "StarOn" + i));
					}
					popup.m_CharacterImage = Child(go, "Character").AddComponent<Image>();
					popup.m_ObjectiveIcons = new[] { Child(go, "Objective").AddComponent<Image>() };
					popup.m_scoreText = Label(go, "Score");
					FormatWithLevelNumber title = Child(go, "Title").AddComponent<FormatWithLevelNumber>();
					title.text = title.gameObject.AddComponent<ZText>();
					Child(go, "Play").AddComponent<Button>();
					PersistentCall.Wire(go.transform.Find("Play").gameObject, popup, "PlayGame");
					DialogButton(go, "Close", popup, "CancelDialog");
					// The pregame powerups: a slot for each the game offers, chosen for the round before Play.
					PreGamePowerupPanel powerups = Child(go, "Powerups").AddComponent<PreGamePowerupPanel>();
					powerups.m_ButtonPrefab = Resources.Load<GameObject>("UI/PreGamePowerupButton");
					powerups.m_ButtonParents = new List<GameObject> { Child(powerups.gameObject, "Slot0"), Child(powerups.gameObject, "Slot1"), Child(powerups.gameObject, "Slot2") };
				}
			},
			// The viral gate (its map node): while locked, the chapter's quest (Quest), a bypass for coins (Bypass, its
			// price in Cost) or Facebook's friends (Facebook: a prompt to connect); once open, on to the next chapter (Next).
			{ UIDialogType.ViralPopup, go =>
				{
					ViralGatePopup gate = go.AddComponent<ViralGatePopup>();
					gate.m_DialogType = UIDialogType.ViralPopup;
					gate.m_TitleText = Label(go, "Title");
					gate.m_LockedTitle = "#ViralGate_Title_Locked";
					gate.m_UnlockedTitle = "#ViralGate_Title_Open";
					gate.m_IncompleteRoot = Child(go, "Incomplete");
					gate.m_CompletedRoot = Child(go, "Completed");
					gate.m_RemindMeObject = DialogButton(gate.m_IncompleteRoot, "RemindMe", gate, "RemindMeClicked");
					gate.m_Checkmark = Child(gate.m_RemindMeObject, "Checkmark");
					gate.m_CostToBypass = Label(gate.m_IncompleteRoot, "Cost").gameObject;
					gate.m_PercentOffSticker = Child(gate.m_IncompleteRoot, "PercentOff");
					Label(gate.m_PercentOffSticker, "Percent");
					gate.m_BypassButton = DialogButton(gate.m_IncompleteRoot, "Bypass", gate, "BuyViralGatePass");
					DialogButton(gate.m_IncompleteRoot, "Quest", gate, "StartNextQuest");
					DialogButton(gate.m_IncompleteRoot, "Facebook", gate, "FacebookClicked");
					DialogButton(gate.m_CompletedRoot, "Next", gate, "GoToNextChapter");
					DialogButton(go, "Close", gate, "CancelDialog");
					// Its quest pane (UIPrePostQuest): a recipe per quest of the chapter (revealed, done, or just done after the
					// quest's round), the time to the next quest's reveal, or the success label once all are done.
					UIPrePostQuest quests = Child(go, "Quests").AddComponent<UIPrePostQuest>();
					quests.m_RecipeSlots = new List<Transform> { Child(quests.gameObject, "Slot0").transform };
					quests.m_Recipe = Resources.Load<GameObject>("UI/QuestRecipe");
					quests.m_RecipeIcons = new List<GameObject> { null };
					quests.timerRoot = Child(quests.gameObject, "Timer");
					quests.timerRoot.SetActive(false);
					quests.timerToNextQuest = quests.timerRoot.AddComponent<UITimer>();
					quests.m_SuccessLabel = Label(quests.gameObject, "Success", "#Quest_Success").gameObject;
					quests.m_SuccessLabel.SetActive(false);
					quests.m_UnlockNowOption = Child(quests.gameObject, "UnlockNow");
				}
			},
			// The chase event: a row (UIChaseMessage) for each of its three prizes (its level, its time left, or collected or
			// expired), and the panel of a prize being collected.
			{ UIDialogType.ChaseDialog, go =>
				{
					UIChaseDialog chase = go.AddComponent<UIChaseDialog>();
					chase.m_DialogType = UIDialogType.ChaseDialog;
					chase.m_ChaseObjects = new UIChaseMessage[3];
					for (int i = 0; i < chase.m_ChaseObjects.Length; i++)
					{
						UIChaseMessage row = Child(go, "Prize" + i).AddComponent<UIChaseMessage>();
						row.m_LevelLabel = Label(row.gameObject, "Level");
						row.m_TimerLabel = Label(row.gameObject, "Timer");
						row.m_CollectedRoot = Child(row.gameObject, "Collected");
						row.m_ExpiredRoot = Child(row.gameObject, "Expired");
						chase.m_ChaseObjects[i] = row;
					}
					chase.m_CollectPrefab = Resources.Load<GameObject>("UI/ChaseCollect");
					chase.m_CollectRoot = Child(go, "CollectRoot").transform;
					DialogButton(go, "Close", chase, "CloseDialog");
				}
			},
			// The Facebook sign-in incentive (on a first link of the player's Facebook account): before sign-in, Login; after
			// it, Collect (the reward is given on the link) or OK closes it.
			{ UIDialogType.FacebookIncentive, go =>
				{
					UIFacebookIncentivizedPopup incentive = go.AddComponent<UIFacebookIncentivizedPopup>();
					incentive.m_DialogType = UIDialogType.FacebookIncentive;
					GameObject login = DialogButton(go, "Login", incentive, "LoginToFacebook");
					GameObject collect = DialogButton(go, "Collect", incentive, "CollectIncentivizedLoginReward");
					PersistentCall.Wire(collect, incentive, "CloseDialog");
					incentive.m_PreLoginList = new List<GameObject> { login };
					incentive.m_PostLoginList = new List<GameObject>();
					StartScene.Set(incentive, "m_CollectRewardButton", collect);
					GameObject ok = DialogButton(go, "OK", incentive, "CloseDialog");
					StartScene.Set(incentive, "m_OkButton", ok);
					collect.SetActive(false);	// Collect and OK show once logged in (Setup)
					ok.SetActive(false);
				}
			},
			// The map HUD's slide-out menu: its tabs (the chapters' meta map, the friends' leaderboard, the settings), each
			// tab button showing its panel.
			{ UIDialogType.SlideOutSagaMenu, go =>
				{
					Assets.Pets.Scripts.UI.SlideoutMenus menu = go.AddComponent<Assets.Pets.Scripts.UI.SlideoutMenus>();
					menu.m_DialogType = UIDialogType.SlideOutSagaMenu;
					menu.m_TabButtons = new List<Button>();
					foreach (string name in new[] { "MetaMapTab", "LeaderboardTab", "SettingsTab" })
					{
						GameObject button = Child(go, name);
						menu.m_TabButtons.Add(button.AddComponent<Button>());
						PersistentCall.Wire(button, menu, "OnTabClicked", menu.m_TabButtons.Count - 1);
					}
					menu.m_MetaMapTabIndex = 0;
					menu.m_LeaderboardTabIndex = 1;
					menu.m_SettingTabIndex = 2;
					menu.m_TabInstances = new List<GameObject> { null, null, null };
					menu.m_PanelTransform = Child(go, "Panel").transform;
					GameObject tab = new GameObject("Metamap", typeof(RectTransform));
					Metamap metamap = tab.AddComponent<Metamap>();
					metamap.m_MetamapSegmentPrefab = Resources.Load<GameObject>("Map/MetamapSegment");
					metamap.m_ScrollPanel = Child(tab, "ScrollPanel");
					metamap.m_ScrollRect = tab.AddComponent<ScrollRect>();
					metamap.metaMapSegments = new List<MetamapSegment>();
					menu.m_TabPrefabs = new List<GameObject> { tab, LeaderboardTab(), SettingsTab() };
				}
			},
			// The round's end. Out of moves (UIOutOfMoves): the offer of more moves for coins (PlayOn), declined by Quit; a
			// near miss first seen shows its FTUE instead, whose offer is free moves (FreeMoves), declined by NoThanks (a
			// player under age).
			{ UIDialogType.OutOfMoves, go =>
				{
					UIOutOfMoves offer = go.AddComponent<UIOutOfMoves>();
					offer.m_DialogType = UIDialogType.OutOfMoves;
					go.AddComponent<ScreenDimmerTrigger>();
					offer.m_OutOfMoves = Child(go, "OutOfMoves");
					offer.m_SoClose = Child(go, "SoClose");
					offer.m_SoCloseText = Label(offer.m_SoClose, "Text");
					offer.m_OutOfMovesMods = new GameObject[0];
					offer.m_OfAgeSoCloseObjects = new GameObject[0];
					offer.m_OutOfMovesFtuePrefab = Resources.Load<GameObject>("Map/FtueDialog");
					offer.m_BuyMovesArrow = Child(go, "BuyMovesArrow");
					offer.m_BuyMovesButton = DialogButton(go, "PlayOn", offer, "TryToBuyExtraMoves");
					offer.m_FTUEBuyButton = DialogButton(go, "FreeMoves", offer, "GiveFreeMoves");
					offer.m_EndGameButton = DialogButton(go, "Quit", offer, "OnClose");
					offer.m_NoThanks = DialogButton(go, "NoThanks", offer, "OnClose");
					// The moves' price and count (the product's), and the bank: the player's coins.
					offer.m_IAPPrice = Label(go, "Price").gameObject;
					offer.m_IAPQuantity = Label(go, "Quantity").gameObject;
					offer.m_Bank = Child(go, "Bank");
					Connector(offer.m_Bank, "Balance", UIConnector.eProcesses.CoinBalance);
				}
			},
			// The won round (UIPrePostGame in its success mode): the score counted up, a star lit at each star score, and
			// Next back to the map.
			{ UIDialogType.PostRoundPopup, go =>
				{
					UIPrePostGame win = go.AddComponent<UIPrePostGame>();
					win.m_DialogType = UIDialogType.PostRoundPopup;
					win.m_CharacterImage = Child(go, "Character").AddComponent<Image>();
					win.m_scoreText = Label(go, "Score");
					win.m_StarsOff = new List<GameObject>();
					win.m_StarsOn = new List<GameObject>();
					for (int i = 0; i < 3; i++)
					{
						win.m_StarsOff.Add(Child(go, "StarOff" + i));
						win.m_StarsOn.Add(Child(go, "StarOn" + i));
					}
					win.m_ExtraMovesIcon = Child(go, "ExtraMoves");
					win.m_CarrotsIcon = Child(go, "Carrots");
					DialogButton(go, "Next", win, "Next");
				}
			},
			// The lost round (UIPostGameFail, which pauses the round while it shows): the level's loss character and line, the
			// life lost; Retry plays the level again and closes it, Next closes it and goes back to the map.
			{ UIDialogType.PostGameFail, go =>
				{
					UIPostGameFail fail = go.AddComponent<UIPostGameFail>();
					fail.m_DialogType = UIDialogType.PostGameFail;
					fail.m_CharacterImage = Child(go, "Character").AddComponent<Image>();
					fail.m_CharacterText = Child(go, "Line").AddComponent<TMPro.TextMeshProUGUI>();
					fail.m_LostLifeText = Child(go, "LostLife");
					fail.m_InfiniteLives = Child(go, "InfiniteLives");
					fail.m_Powerups = Child(go, "Powerups");
					PersistentCall.Wire(DialogButton(go, "Retry", fail, "Retry"), fail, "CloseDialog");	// closing it unpauses
					DialogButton(go, "Next", fail, "CloseDialog");
				}
			},
			// The pause menu (the round paused while it shows): Resume closes it; Quit asks to confirm (the quit confirm
			// shows once it closes); its settings pane toggles music, sound and hints, and Retry gives the round up for the
			// lost round's popup.
			{ UIDialogType.PauseMenu, go =>
				{
					PauseMenu pause = go.AddComponent<PauseMenu>();
					pause.m_DialogType = UIDialogType.PauseMenu;
					DialogButton(go, "Resume", pause, "CloseDialog");
					PersistentCall.Wire(DialogButton(go, "Quit", pause, "DoQuitConfirm"), pause, "CloseDialog");
					UISettingsPane settings = Child(go, "Settings").AddComponent<UISettingsPane>();
					settings.m_MusicImage = Child(CommandButton(settings.gameObject, "Music", "MusicControl").gameObject, "On");
					settings.m_SfxImage = Child(CommandButton(settings.gameObject, "Sfx", "SFXControl").gameObject, "On");
					settings.m_HintImage = Child(CommandButton(settings.gameObject, "Hints", "ShowHints").gameObject, "On");
					settings.m_RetryButton = DialogButton(settings.gameObject, "Retry", pause, "DoQuitRetry");
					PersistentCall.Wire(settings.m_RetryButton, pause, "CloseDialog");
				}
			},
			// The quit's confirmation (the round paused while it shows): its title, the life the quit costs (or the unlimited
			// lives', or the Orange Throne's loss); Quit ends the round, back to the map; Back closes it.
			{ UIDialogType.PauseQuitConfirm, go =>
				{
					UIQuitConfirmScreen confirm = go.AddComponent<UIQuitConfirmScreen>();
					confirm.m_DialogType = UIDialogType.PauseQuitConfirm;
					confirm.m_TitleLabel = Label(go, "Title");
					confirm.m_BackgroundDim = Child(go, "Dim");
					confirm.m_HardLevelObject = Child(go, "HardLevel");
					confirm.m_HardLevelObject.SetActive(false);
					confirm.m_HeartRoot = Child(go, "Heart");
					confirm.m_LostLifeText = Child(confirm.m_HeartRoot, "LostLife");
					confirm.m_InfiniteLives = Child(confirm.m_HeartRoot, "InfiniteLives");
					confirm.m_OrangeThroneRoot = Child(go, "OrangeThrone");
					confirm.m_OrangeThroneRoot.SetActive(false);
					PersistentCall.Wire(DialogButton(go, "Quit", confirm, "DoQuit"), confirm, "CloseDialog");
					DialogButton(go, "Back", confirm, "CloseDialog");
				}
			},
			// A pet not yet reached (or an event above the player's level): its picture and what it says; OK closes it.
			{ UIDialogType.UpcomingPetPopup, go =>
				{
					UIUpcomingPetPopup upcoming = go.AddComponent<UIUpcomingPetPopup>();
					upcoming.m_DialogType = UIDialogType.UpcomingPetPopup;
					upcoming.m_PetImage = Child(go, "Pet").AddComponent<Image>();
					upcoming.m_Description = Label(go, "Description");
					DialogButton(go, "OK", upcoming, "CloseDialog");
				}
			},
			// A pet met for the first time (the map's unlock of the level that introduces it): its picture, name and
			// description; OK closes it.
			{ UIDialogType.CharacterUnlock, go =>
				{
					UICharacterUnlockDialog unlock = go.AddComponent<UICharacterUnlockDialog>();
					unlock.m_DialogType = UIDialogType.CharacterUnlock;
					unlock.m_CharacterImage = Child(go, "Character").AddComponent<Image>();
					unlock.m_CharacterName = Label(go, "Name");
					unlock.m_CharacterDescription = Label(go, "Description");
					DialogButton(go, "OK", unlock, "CloseDialog");
				}
			},
			// The offer of a powerup the player has none of (in the round, its HUD button; before it, its pre-round button):
			// its description, its price and the doober of what it buys; Buy pays for it with coins, Close cancels it.
			{ UIDialogType.PowerupConfirm, go =>
				{
					leash.game.ui.powerup.UIPowerupConfirmDialog offer = go.AddComponent<leash.game.ui.powerup.UIPowerupConfirmDialog>();
					offer.m_DialogType = UIDialogType.PowerupConfirm;
					StartScene.Set(offer, "m_DooberAnchor", Child(go, "Doober").transform);
					StartScene.Set(offer, "m_Description", Label(go, "Description"));
					offer.priceLabel = Label(go, "Price");
					DialogButton(go, "Buy", offer, "ConfirmBuyPowerup");
					DialogButton(go, "Close", offer, "CancelDialog");
				}
			},
			// The in-round feedback: a nice move, the bonus moves and the win, each gone when its clip ends.
			{ UIDialogType.NiceMove, go =>
				{
					UINiceMove niceMove = go.AddComponent<UINiceMove>();
					niceMove.m_Image = Child(go, "Image").AddComponent<Image>();
					niceMove.m_MessageText = Label(go, "Message");
				}
			},
			{ UIDialogType.BonusMoves, go =>
				{
					go.AddComponent<Animator>().runtimeAnimatorController = Controllers.InGamePopup();
					go.AddComponent<UIPetsUnleashedPopup>();
				}
			},
			{ UIDialogType.LevelWin, go =>
				{
					go.AddComponent<Animator>().runtimeAnimatorController = Controllers.InGamePopup();
					UIWinPopup win = go.AddComponent<UIWinPopup>();
					win.m_IconAnchor = Child(go, "Icon").AddComponent<Image>();
					win.m_Objective = Child(go, "Objective").transform;
				}
			},
			{ UIDialogType.FTUEInstructions, go =>
				{
					UITutorialDialog tutorial = Child(go, "Tutorial").AddComponent<UITutorialDialog>();
					tutorial.m_DefaultFTUEDisplay = new UITutorialDialog.FTUE_Display();
					tutorial.m_DefaultFTUEDisplay.m_InstructionBubble = Child(tutorial.gameObject, "Bubble");
					tutorial.m_DefaultFTUEDisplay.m_InstructionLabel = Label(tutorial.m_DefaultFTUEDisplay.m_InstructionBubble, "Label");
				}
			},
			// UIGlobal's flight of a prop (the moves left's reward pieces): path points a and b, the prop under Object, a clip
			// per animation type.
			{ UIDialogType.AnimateToTarget, go =>
				{
					AnimationConnector connector = go.AddComponent<AnimationConnector>();
					connector.m_Path = new[] { Child(go, "a").transform, Child(go, "b").transform };
					connector.m_Object = Child(go, "Object").transform;
					connector.m_Animation = go.AddComponent<Animation>();
					foreach (AnimateToTargetEvent.eAnimType type in Enum.GetValues(typeof(AnimateToTargetEvent.eAnimType)))
					{
						connector.m_Animation.AddClip(new AnimationClip { name = type.ToString(), length = 0.5f }, type.ToString());
					}
				}
			},
		};

		// Registers the table and the dialogs with the engine's stand-in.
		public static void Register()
		{
			foreach (KeyValuePair<string, Action<GameObject>> prefab in Table)
			{
				StandIn.RegisterPrefab(prefab.Key, prefab.Value);
			}
			foreach (KeyValuePair<UIDialogType, Action<GameObject>> dialog in Dialogs)
			{
				Action<GameObject> build = dialog.Value;
				StandIn.RegisterPrefab("UI/" + dialog.Key, go =>
				{
					build(go);
					// Serialized arrays of engine objects are empty, not null, in Unity's prefabs.
					foreach (UILeashDialog leashDialog in go.GetComponentsInChildren<UILeashDialog>(true))
					{
						leashDialog.m_AnimatedButtons = new Animator[0];
						leashDialog.m_PostAnimActivate = new GameObject[0];
					}
				});
			}
		}

		// The start scene's UI root: UIGlobal, its popup parents, splash screen and the list of its dialogs.
		// The puzzle and what its board needs: its win flow and cameos, the pools and anchors it builds into, its scene
		// fallback and HUD. The puzzle tests build their board with it too.
		public static void PuzzleBoard(GameObject go)
		{
			global::Puzzle puzzle = go.AddComponent<global::Puzzle>();
			go.AddComponent<leash.game.winflowcontrol.WinFlowController>();
			leash.game.characterCameo.CharacterCameoController cameos = go.AddComponent<leash.game.characterCameo.CharacterCameoController>();
			cameos.m_CameoPowerupData = new List<leash.game.characterCameo.CharacterCameoPowerupData>
			{
				Resources.Load<leash.game.characterCameo.CharacterCameoPowerupData>("Puzzle/Cameos/Hammer"),
				Resources.Load<leash.game.characterCameo.CharacterCameoPowerupData>("Puzzle/Cameos/RowColumn"),
			};
			puzzle.m_gameObjectManager = go.AddComponent<GameObjectPools>();
			puzzle.m_ObjectManagerObjects = Child(go, "Objects").transform;
			puzzle.m_PieceDarkenContainer = puzzle.m_ObjectManagerObjects;
			puzzle.m_PieceDarken = Resources.Load<GameObject>("Puzzle/PieceDarken");
			puzzle.m_canvas = Child(go, "Canvas").AddComponent<Canvas>();
			// CalcPos scales (vOffset - (col,row)) by the spacing, and vOffset holds (cols-1, rows-1) scaled by it: a spacing of
			// one half puts the board's centre, for any size, on the puzzle's position (the view's centre).
			puzzle.m_PieceSpacing = new Vector3(0.5f, 0.5f, 0);
			// A board taller than its view scrolls the puzzle's own object; the view window (the stencil's top and bottom, the
			// scroll's borders and objective indicators, a column each) stays beside it, under the state's object.
			PuzzleScrollForObjective scroll = go.AddComponent<PuzzleScrollForObjective>();
			scroll.enabled = false;
			puzzle.m_ScrollForObjectiveScript = scroll;
			puzzle.m_BoardStencilContainer = Child(go.transform.parent != null ? go.transform.parent.gameObject : go, "Stencil");
			puzzle.m_BoardStencilContainer.SetActive(false);
			puzzle.m_BoardStencilTop = Child(puzzle.m_BoardStencilContainer, "Top");
			puzzle.m_BoardStencilBottom = Child(puzzle.m_BoardStencilContainer, "Bottom");
			scroll.m_TopBorder = Child(puzzle.m_BoardStencilContainer, "TopBorder");
			scroll.m_BottomBorder = Child(puzzle.m_BoardStencilContainer, "BottomBorder");
			scroll.m_BoardStencilObjectiveIndicatorContainer = Child(puzzle.m_BoardStencilContainer, "Indicators");
			for (int i = 0; i < 9; i++)
			{
				Child(scroll.m_BoardStencilObjectiveIndicatorContainer, "Indicator" + i).SetActive(false);
			}
			puzzle.m_UnoccludedLayerName = "Default";
			puzzle.m_HintTime = 5f;
			puzzle.m_HintAnimClip = new AnimationClip { name = "hint", length = 1f, wrapMode = WrapMode.Loop };	// played by the two pieces of a hinted move
			puzzle.m_PuzzleSceneFallback = new WeakAssetReference("puzzle-scene", "PuzzleScene");
			puzzle.m_UI = new global::Puzzle.ui();
			puzzle.m_UI.m_UnityGameHUD = Resources.Load<GameObject>("Puzzle/GameHUD");
			puzzle.m_UI.m_Objective = Resources.Load<GameObject>("Puzzle/ObjectiveBanner");
			puzzle.m_UI.m_SelectPieceEffect = new PieceEffect { m_FX = Resources.Load<GameObject>("Puzzle/FX/PieceSelect"), m_FxAsChild = true };
			puzzle.m_MovesLeftRewardMarker = Child(go, "MovesLeftRewardMarker").transform;	// where the moves left's reward pieces fly from
		}

		public static void BuildUIGlobal(GameObject go)
		{
			go.AddComponent<UIButtonZ>().m_ClickCommand = "backbutton";
			UIGlobal global = go.AddComponent<UIGlobal>();
			StartScene.Set(global, "m_DialogParent", PopupParent(go, "DialogParent"));
			StartScene.Set(global, "m_StackedDialogParent", PopupParent(go, "StackedDialogParent"));
			StartScene.Set(global, "m_AboveLoadingScreenParent", PopupParent(go, "AboveLoadingScreenParent"));
			StartScene.Set(global, "m_CloseSurface", Child(go, "CloseSurface"));
			Canvas hud = Child(go, "HUDCanvas").AddComponent<Canvas>();
			hud.renderMode = RenderMode.ScreenSpaceCamera;	// before the camera that the map or the round's HUD names
			StartScene.Set(global, "m_HUDCanvas", hud);

			GameObject splash = Child(go, "Splash");
			splash.AddComponent<LoadingScreen>().ChildRoot = Child(splash, "ChildRoot");
			StartScene.Set(global, "m_SplashScreen", splash);

			List<DialogAndTypePair> pairs = new List<DialogAndTypePair>();
			foreach (UIDialogType type in Dialogs.Keys)
			{
				pairs.Add(new DialogAndTypePair { DialogType = type, DialogName = "Assets/Resources/UI/" + type + ".prefab" });
			}
			StartScene.Set(global, "m_AllUIPopupsAndScreens", pairs.ToArray());
		}

		// The slide-out menu's leaderboard: a row for the player and each friend (by level), the sign-in incentive's row
		// while logged out, and the invites (Facebook, SMS, e-mail).
		private static GameObject LeaderboardTab()
		{
			GameObject tab = new GameObject("Leaderboard", typeof(RectTransform));
			FriendsLeaderboard leaderboard = tab.AddComponent<FriendsLeaderboard>();
			leaderboard.FriendEntryPrefab = Resources.Load<GameObject>("UI/FriendsLeaderboardEntry");
			leaderboard.FacebookIncentivizedPrfab = Resources.Load<GameObject>("UI/FacebookIncentivizedSlideout");
			leaderboard.DividerPrefab = Resources.Load<GameObject>("UI/LeaderboardDivider");
			leaderboard.EntriesParent = Child(tab, "Entries");
			leaderboard.ScrollArea = tab.AddComponent<ScrollRect>();
			leaderboard.InvitesTab = Child(tab, "Invites");
			DialogButton(leaderboard.InvitesTab, "Facebook", leaderboard, "OnFacebookInviteClicked");
			leaderboard.SMSButton = DialogButton(leaderboard.InvitesTab, "SMS", leaderboard, "OnInviteSMSClicked");
			leaderboard.EmailButton = DialogButton(leaderboard.InvitesTab, "Email", leaderboard, "OnInviteEMailClicked");
			return tab;
		}

		// The slide-out menu's settings: the networks' connect buttons (Facebook's), achievements, music and effects
		// switches, the help centre and the game's info.
		private static GameObject SettingsTab()
		{
			GameObject tab = new GameObject("Settings", typeof(RectTransform));
			Settings settings = tab.AddComponent<Settings>();
			settings.m_NetworkRoot = Child(tab, "Networks");
			NetworkToggleButonsBuilder networks = settings.m_NetworkRoot.AddComponent<NetworkToggleButonsBuilder>();
			networks.m_Parent = settings.m_NetworkRoot.transform;
			networks.m_ButtonPrefab = Resources.Load<GameObject>("UI/NetworkToggleButton");
			networks.m_Networks = new List<NetworkToggleButonsBuilder.NetworkButtonInfo> { new NetworkToggleButonsBuilder.NetworkButtonInfo { m_Color = Color.white, m_ToggleOnClick = settings.m_NetworkRoot.AddComponent<FacebookConnectToggle>() } };
			settings.m_AchievementButton = DialogButton(tab, "Achievements", settings, "AchievementsClicked");
			SoundSettings sound = Child(tab, "Sound").AddComponent<SoundSettings>();
			sound.m_MusicCheckmark = Child(DialogButton(sound.gameObject, "Music", sound, "ToggleMusic"), "Checkmark");
			sound.m_SFXCheckmark = Child(DialogButton(sound.gameObject, "SFX", sound, "ToggleSFX"), "Checkmark");
			CommandButton(tab, "HelpCenter", "help center");
			CommandButton(tab, "InfoAbout", "info about");
			return tab;
		}

		// A logged-in-state dependent object (UILoggedInObjects): shown in the given states.
		private static UILoggedInObjects.LoggedInStateDependentObject StateDependent(GameObject go, params UILoggedInObjects.LoggedInState[] states)
		{
			return new UILoggedInObjects.LoggedInStateDependentObject { m_GameObject = go, m_OnStates = new List<UILoggedInObjects.LoggedInState>(states), m_ConfigStates = new List<UILoggedInObjects.ConfigSet>() };
		}

		private static void CoinStore(GameObject go, UIDialogType type)
		{
			UICoinStore store = go.AddComponent<UICoinStore>();
			store.m_DialogType = type;
			store.m_ItemParent = Child(go, "Items");
			store.m_ItemParent.AddComponent<VerticalLayoutGroup>();	// the store fills its rows to its scroll view's height
			GameObject scroll = new GameObject("Scroll", typeof(RectTransform));
			scroll.transform.SetParent(go.transform, false);
			StartScene.Set(store, "m_ScrollRectParent", scroll.transform);
			StartScene.Set(store, "m_StarterPackPrefab", Resources.Load<GameObject>("UI/StarterPack"));
			store.m_IAPEntryPrefab = Resources.Load<GameObject>("UI/CoinStoreRow");
			store.m_AdButtonPanel = Child(go, "AdButtons");
			store.m_OfferwallButton = Child(store.m_AdButtonPanel, "OfferWall");
			store.m_OfferwallButton.AddComponent<Button>();
			PersistentCall.Wire(store.m_OfferwallButton, store.m_OfferwallButton.AddComponent<UIOfferWallButton>(), "ShowOfferWall");
			store.m_AdRemovalPanel = Child(go, "AdRemoval");
			store.m_AdsLabel = Child(go, "AdsLabel").AddComponent<Text>();	// the deal of a coin bonus
			DialogButton(go, "Close", store, "CancelDialog");
		}

		private static MapNode MapNodeButton(GameObject go)
		{
			MapNode node = go.AddComponent<MapNode>();
			node.m_Button = go.AddComponent<Button>();
			node.m_Animator = go.AddComponent<Animator>();
			node.m_Animator.runtimeAnimatorController = Controllers.Node();
			node.m_LevelLabel = Child(go, "Label").AddComponent<Text>();
			node.m_ColorAnimatedImage = Child(go, "Color").AddComponent<Image>();	// its color brightens the ribbon up to the next node as it unlocks
			return node;
		}

		private static readonly Color[] s_PieceFxColors = { Color.red, Color.yellow, Color.green, Color.blue };

		// A chapter's zone: the ribbon's spline that its nodes sit on, Max's spots, the chest's builder and the upcoming pet's.
		private static void MapZone(GameObject g)
		{
			MapZone zone = g.AddComponent<MapZone>();
			zone.MinXExtent = -10f;
			zone.MaxXExtent = 10f;
			zone.OffsetTransform = Child(g, "Offset").transform;
			zone.m_SplineStartPoint = Child(zone.OffsetTransform.gameObject, "Nodes").transform;
			zone.m_SplinePoints = new Transform[3];
			for (int i = 0; i < zone.m_SplinePoints.Length; i++)
			{
				zone.m_SplinePoints[i] = Child(zone.OffsetTransform.gameObject, "Spline" + i).transform;
				zone.m_SplinePoints[i].localPosition = new Vector3(-8f + 8f * i, 0, 0);
			}
			zone.m_RelationshipLocations = Child(zone.OffsetTransform.gameObject, "MaxSpots").transform;
			Child(zone.m_RelationshipLocations.gameObject, "0").transform.localPosition = new Vector3(-8f, -2f, 0);
			Child(zone.m_RelationshipLocations.gameObject, "1").transform.localPosition = new Vector3(8f, -2f, 0);
			zone.m_RewardBuilder = Child(zone.OffsetTransform.gameObject, "Chest").AddComponent<UIMapRewardBuilder>();
			zone.m_UpcomingPetBuilder = Child(zone.OffsetTransform.gameObject, "UpcomingPet").AddComponent<UIUpcomingPetBuilder>();
		}

		private static void Piece(GameObject go, int n, CommonLevelSetRes.ePrefabTypes eType = CommonLevelSetRes.ePrefabTypes.Invalid)
		{
			PuzzlePiece piece = go.AddComponent<PuzzlePiece>();
			piece.m_PieceType = eType == CommonLevelSetRes.ePrefabTypes.Invalid ? (CommonLevelSetRes.ePrefabTypes)n : eType;
			piece.m_MatchingPieceType = (PuzzlePiece.eMatchingPieceType)(n - 1);
			piece.m_MatchingType = PuzzlePiece.eMatchingTypes.matching;
			piece.m_FXColor = s_PieceFxColors[n - 1];	// its effects' tint
			go.AddComponent<ObjectiveTracker>().m_Type = Objective.Types.MatchingTypeP1 + (n - 1);	// collected as a piece of its color
			// A special piece nests the mod that runs it (Puzzle/Mods/<mod type>), so one that a level's data lays goes off too.
			switch (eType.ToString().Substring(2))
			{
				case "_RowClear":
					Mod<SPLineClear>(Child(go, "RowClear"), PuzzlePieceMod.eTypes.RowClear);
					break;
				case "_ColumnClear":
					Mod<SPLineClear>(Child(go, "ColumnClear"), PuzzlePieceMod.eTypes.ColumnClear);
					break;
				case "_AreaBomb":
					Mod<SPAreaClear>(Child(go, "Bomb"), PuzzlePieceMod.eTypes.Bomb);
					break;
			}
		}

		// The parakeet: a piece of its color whose targeter, hit, flies to the best target and hits it (its animator's states: the
		// flight, the hit, the leaving); the visual mods it carries after a merge with a line clear or a bomb.
		private static void Parakeet(GameObject go, int n)
		{
			Piece(go, n, CommonLevelSetRes.ePrefabTypes.P1_Square + 4 * (n - 1));
			PieceAITargeter targeter = go.AddComponent<PieceAITargeter>();
			targeter.m_Sprite = go.AddComponent<SpriteRenderer>();
			targeter.m_AnimationController = go.AddComponent<Animator>();
			targeter.m_AnimationController.runtimeAnimatorController = Controllers.Parakeet();
			targeter.m_RowClearVisualMod = Child(go, "RowClear");
			targeter.m_ColumnClearVisualMod = Child(go, "ColumnClear");
			targeter.m_AreaClearVisualMod = Child(go, "AreaClear");
		}

		// A special piece's mod: its type and the special piece that runs it.
		private static void Mod<T>(GameObject go, PuzzlePieceMod.eTypes eType) where T : SpecialPiece
		{
			go.AddComponent<PuzzlePieceMod>().m_Type = eType;
			go.AddComponent<T>();
		}

		// A dialog's button whose click calls the dialog's method, as the prefab's onClick entry does.
		private static GameObject DialogButton(GameObject parent, string name, Component dialog, string method)
		{
			GameObject go = Child(parent, name);
			go.AddComponent<Button>();
			PersistentCall.Wire(go, dialog, method);
			return go;
		}

		// A link's button (UIUrlButton, or UISupportButton with the player's details): its click opens the page in the phone's browser.
		private static T UrlButton<T>(GameObject parent, string name, string url) where T : UIUrlButton
		{
			GameObject go = Child(parent, name);
			T button = go.AddComponent<T>();
			button.m_URL = url;
			button.m_ShouldUseInlineWebview = false;
			go.AddComponent<Button>();
			PersistentCall.Wire(go, button, "OnClick");
			return button;
		}

		// A button as the game's prefabs wire it: its click calls UIButtonZ.OnClick, which raises the command.
		public static UIButtonZ CommandButton(GameObject parent, string name, string command)
		{
			GameObject go = Child(parent, name);
			UIButtonZ buttonZ = go.AddComponent<UIButtonZ>();
			buttonZ.m_ClickCommand = command;
			go.AddComponent<Button>();
			PersistentCall.Wire(go, buttonZ, "OnClick");
			return buttonZ;
		}

		private static GameObject PopupParent(GameObject root, string name)
		{
			GameObject parent = Child(root, name);
			parent.AddComponent<Animator>().StandInState = "Inactive";
			parent.AddComponent<UIDialogAnimParent>();
			parent.AddComponent<PopupParentClips>();
			return parent;
		}

		// A text that the game keeps up to date (UIConnector): the coin balance, the lives and the time to the next, the level's objective.
		private static UIConnector Connector(GameObject parent, string name, UIConnector.eProcesses process)
		{
			UIConnector connector = Child(parent, name).AddComponent<UIConnector>();
			connector.m_Component = connector.gameObject.AddComponent<Text>();
			connector.m_ProcessType = process;
			return connector;
		}

		// A map's reward chest (UIMapReward): locked, worked towards (its stars), earned (it jiggles) or collected; a press
		// shows its popup.
		private static UIMapReward MapChest(GameObject g)
		{
			UIMapReward chest = g.AddComponent<UIMapReward>();
			g.AddComponent<BoxCollider>();
			chest.m_LockIcon = Child(g, "LockIcon");
			chest.m_Locked = Child(g, "Locked");
			chest.m_Unlocked = Child(g, "Unlocked");
			chest.AnimParent = Child(g, "Anim");
			Animation sway = chest.AnimParent.AddComponent<Animation>();
			foreach (string clip in new[] { "map_icon_sway", "map_treasure_jiggle" })
			{
				sway.AddClip(new AnimationClip { name = clip, length = 1f }, clip);
			}
			chest.m_JiggleFx = Child(g, "JiggleFx").AddComponent<ParticleSystem>();
			chest.m_StarsGroup = Child(g, "Stars");
			chest.m_StarsLabel = Label(chest.m_StarsGroup, "Count");
			g.AddComponent<Button>();
			PersistentCall.Wire(g, chest, "ShowTreasurePopup");
			return chest;
		}

		public static GameObject Child(GameObject parent, string name)
		{
			GameObject child = new GameObject(name);
			child.transform.SetParent(parent.transform, false);
			return child;
		}

		// A label; with a key, the string it shows (its parameters set by the game).
		public static TMPro_LocalizedLabel Label(GameObject parent, string name, string key = null)
		{
			TMPro_LocalizedLabel label = Child(parent, name).AddComponent<TMPro_LocalizedLabel>();
			if (key != null)
			{
				StartScene.Set(label, "m_Key", key);
			}
			return label;
		}
	}
}
