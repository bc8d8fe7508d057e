/*
 * Shows the dialog that appears when a puzzle runs out of moves or time, and offers to buy more,
 * take free moves during a first-time flow, or quit. Awake builds the layout: it fills the
 * objective label, swaps the music, and calls ShowSoClose, which may start the first-time flow and
 * set m_IsInFTUE. Awake then toggles buttons and labels from the level data, the stored purchase
 * count and the user's age. Start reads m_IsInFTUE to choose which product's price and quantity to
 * show. Button handlers share m_IsInCloseFlow so that only the first action takes effect, and a
 * network-failure event clears it again.
 */
using System.Collections;

using UnityEngine;

using leash.core.localization;
using leash.core.localization.ui;
using leash.core.logging;
using leash.core.subsystems;
using leash.game.localization;
using leash.game.ui;

public class UIOutOfMoves : UILeashDialog
{
    /// <summary>
    /// Localization keys for the objective reminder, one for each objective kind. The _COPPA
    /// variants are chosen when there is no current user or the user is not of age.
    /// </summary>
    private const string kScoreObjectiveText = "#OutOfMoves_Score";
    private const string kDropperObjectiveText = "#OutOfMoves_Dropper";
    private const string kDigObjectiveText = "#OutOfMoves_Dig";
    private const string kRevealCakeObjectiveText = "#OutOfMoves_RevealCake";
    private const string kRevealCarrotObjectiveText = "#OutOfMoves_RevealCarrot";
    private const string kMatchObjectiveText = "#OutOfMoves_Match";
    private const string kSquirrelObjectiveText = "#OutOfMoves_Squirrel";
    private const string kLightObjectiveText = "#OutOfMoves_Norman";
    private const string kUnderageScoreObjectiveText = "#OutOfMoves_Score_COPPA";
    private const string kUnderageDropperObjectiveText = "#OutOfMoves_Dropper_COPPA";
    private const string kUnderageDigObjectiveText = "#OutOfMoves_Dig_COPPA";
    private const string kUnderageRevealCakeObjectiveText = "#OutOfMoves_RevealCake_COPPA";
    private const string kUnderageRevealCarrotObjectiveText = "#OutOfMoves_RevealCarrot_COPPA";
    private const string kUnderageMatchObjectiveText = "#OutOfMoves_Match_COPPA";
    private const string kUnderageSquirrelObjectiveText = "#OutOfMoves_Squirrel_COPPA";
    private const string kUnderageLightObjectiveText = "#OutOfMoves_Norman_COPPA";
    /// <summary>
    /// Product that Start looks up in place of the impulse product while the first-time flow is
    /// active.
    /// </summary>
    private const string kFTUEProductID = "FreeFiveMovesForFTUE";
    
    private const string kStringLib = "strings";

    public GameObject m_SoClose;
    public GameObject m_OutOfMoves;
    public GameObject m_NoThanks;
    public GameObject m_CloseButton;
    public GameObject m_OutOfTime;
    public GameObject m_MovesBonus;
    public GameObject[] m_OutOfMovesMods;
    public GameObject m_NoMoves;
    public GameObject m_BuyMovesButton;
    public GameObject m_FTUEBuyButton;
    public GameObject m_EndGameButton;
    public GameObject m_ButtonPressVFX;
    public GameObject m_BuyMovesArrow;
    public GameObject m_OutOfMovesFtuePrefab;
    public GameObject m_Bank;
    public GameObject m_Title;
    public GameObject m_IAPPrice;
    public GameObject m_IAPQuantity;
    public GameObject m_BuyTimeQuantity;
    /// <summary>
    /// Number of moves that GiveFreeMoves grants without payment.
    /// </summary>
    public int m_FTUEMovesToAdd = 5;
    /// <summary>
    /// Seconds that crHoldForPurchase waits for the button effect before closing the dialog.
    /// </summary>
    public float m_WaitTimeForEffects = 1f;

    public TMPro_LocalizedLabel m_ObjectiveText;
    public TMPro_LocalizedLabel m_SoCloseText;

    /// <summary>
    /// ShowSoClose activates these only for of-age users, and only when the level is a close call.
    /// </summary>
    public GameObject[] m_OfAgeSoCloseObjects;

    /// <summary>
    /// Overlay built as a child by ShowSoClose for the first-time flow. OnEnable keeps it drawn
    /// last and OnDestroy removes it.
    /// </summary>
    GameObject m_CloseCallFtueInstance = null;
    UISimpleDialog m_FTUEDialog;
    /// <summary>
    /// Set only inside ShowSoClose during Awake. Awake's later button toggles and Start's product
    /// choice read it, so ShowSoClose has to run before them.
    /// </summary>
    bool m_IsInFTUE = false;
    ZEventBank m_EventBank;
    /// <summary>
    /// Overwritten in Start with the puzzle's current impulse purchase id.
    /// </summary>
    string m_CoinProductID = "moremoves";

    /// <summary>
    /// Latches once a buy, free-move or close action starts, so repeated taps do nothing. It is
    /// reset in Awake, in OnEnable and when a network failure arrives.
    /// </summary>
    bool m_IsInCloseFlow = false;

    void Awake()
    {
        if (m_ObjectiveText != null)
        {
            // The label is filled only when it is assigned. An empty string results when no
            // objective kind matches.
            UIGlobal.setLabelTextSafe(m_ObjectiveText, GetObjectiveString());
        }
        // For every character except the one excluded here, the gameplay music stops and the
        // no-moves sting plays.
        if (Puzzle.get.GetCharacter() != Puzzle_Character.Character.Leonard)
        {
            SubsystemContainerSingleton<GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>().StopMusic();
            SubsystemContainerSingleton<GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>().PlaySFX("sting_gameplay_no_moves");
        }

        // Hidden by default. ShowSoClose turns it back on if it starts the first-time flow.
        m_BuyMovesArrow.SetActive(false);

        // check if near won game
        ShowSoClose();

        // Read after ShowSoClose has run, so m_IsInFTUE already holds its final value for the
        // toggles below.
        PuzzleLevelData levelData = Puzzle.get.puzzleLevelData;
        PuzzleProgressEvent progressEvent = Puzzle.get.progressEvent;
        bool isTimedLevel = levelData.isTimed;
        // A level flagged noPossibleFail shows the no-moves panel and never the buy button. The
        // buy button is also withheld during the first-time flow, which shows the FTUE buy button
        // instead.
        bool canShowBuyMoves = !progressEvent.noPossibleFail;

        bool showBuyMoves = canShowBuyMoves && !m_IsInFTUE;
        bool showNoMoves = progressEvent.noPossibleFail;
        
        UIGlobal.setActiveSafe(m_BuyMovesButton, showBuyMoves);
        UIGlobal.setActiveSafe(m_FTUEBuyButton, m_IsInFTUE);
        UIGlobal.setActiveSafe(m_Bank, !m_IsInFTUE);
        // Timed levels show the out-of-time panel. Move levels show the moves bonus unless a
        // purchase-count variant replaces it below.
        UIGlobal.setActiveSafe(m_OutOfTime, isTimedLevel);
        UIGlobal.setActiveSafe(m_MovesBonus, !isTimedLevel);
        UIGlobal.setActiveSafe(m_NoMoves, showNoMoves);
        
        // All purchase-count variants start hidden, and at most one is switched on below.
        for (int i = 0; i < m_OutOfMovesMods.Length; ++i)
        {
            UIGlobal.setActiveSafe(m_OutOfMovesMods[i], false);
        }
        
        if (!isTimedLevel)
        {
            // The count picks a variant by index count-1. A count of 2 with three variants shows
            // m_OutOfMovesMods[1] in place of m_MovesBonus, a count of 7 clamps to 3 and shows the
            // last one, and 0 keeps the plain bonus. An empty array clamps every count to 0.
            int nPurchased = ZUserKeys.GetInt("ImpulsePurchaseCount", 0);
            nPurchased = Mathf.Clamp(nPurchased, 0, m_OutOfMovesMods.Length);
            if (nPurchased > 0)
            {
                UIGlobal.setActiveSafe(m_MovesBonus, false);
                UIGlobal.setActiveSafe(m_OutOfMovesMods[nPurchased - 1], true);
            }
        }
        
        // A timed level shows the seconds quantity instead of a price. A move level shows the
        // price and hides the seconds label.
        if (isTimedLevel)
        {
            UIGlobal.setLabelTextSafe(m_Title, "#Out_Of_Time");
            UIGlobal.setActiveSafe(m_IAPPrice, false);
            UIGlobal.setActiveSafe(m_BuyTimeQuantity, true);
        }
        else
        {
            UIGlobal.setLabelTextSafe(m_Title, "#Out_Of_Moves");
            UIGlobal.setActiveSafe(m_IAPPrice, true);
            UIGlobal.setActiveSafe(m_BuyTimeQuantity, false);
        }

        // Having no user counts as not of age. Such users get the No Thanks button, while of-age
        // users get the close button unless the first-time flow is active.
        bool isOfAge = zCurrentUser.instance != null && zCurrentUser.instance.IsOfAge;
        UIGlobal.setActiveSafe(m_NoThanks, !isOfAge);
        UIGlobal.setActiveSafe(m_CloseButton, isOfAge && !m_IsInFTUE);

        m_IsInCloseFlow = false;
    }

    void Start()
    {
        // Start runs after Awake, so the first-time choice below is already settled.
        m_CoinProductID = Puzzle.get.GetCurrentImpulsePurchaseId();

        CoinPurchaseProduct product;

        if (m_IsInFTUE)
        {
            product = CoinPurchaseProducts.instance.getProduct(kFTUEProductID);            
        }
        else
        {
            product = CoinPurchaseProducts.instance.getProduct(m_CoinProductID);
        }

        // If the product is not found, the labels keep what the prefab holds. The same quantity
        // fills both the moves label and the seconds label, and Awake has already decided which of
        // them is visible.
        if (product != null)
        {
            UIGlobal.setLabelTextSafe(m_IAPPrice, product.Cost.ToString());
            UIGlobal.setLabelTextSafe(m_IAPQuantity, "+" + product.Quantity.ToString());
            UIGlobal.setLabelTextSafe(m_BuyTimeQuantity, "+" + product.Quantity.ToString() + " " + PetsLocalization.Get(kStringLib, "#MyKitchen_Secs"));
        }
    }

    /// <summary>
    /// Hides the buy and end-game buttons, skipping either one that is not assigned.
    /// </summary>
    void DisableButtons()
    {
        if (m_BuyMovesButton != null)
            m_BuyMovesButton.SetActive(false);
        if (m_EndGameButton != null)
            m_EndGameButton.SetActive(false);
    }

    /// <summary>
    /// Only the first call disables the buttons and starts the purchase of the product chosen by
    /// GetProductId. The flag then stays set until OnNetworkFailed clears it, so a purchase that
    /// fails for lack of network can be tried again.
    /// </summary>
    public void TryToBuyExtraMoves()
    {
        if (!m_IsInCloseFlow)
        {
            DisableAllButtons();
            Puzzle.get.BuyExtendedMoves(GetProductId());
        }

        m_IsInCloseFlow = true;
    }

    /// <summary>
    /// On the first call, adds m_FTUEMovesToAdd moves for free and then takes the same play-on path
    /// as a purchase, which closes the dialog after the effect delay.
    /// </summary>
    public void GiveFreeMoves()
    {
        if (!m_IsInCloseFlow)
        {
            Puzzle.get.FreeExtendGame(m_FTUEMovesToAdd);
            DoPlayOnChoice();
        }
        
        m_IsInCloseFlow = true; 
    }

    /// <summary>
    /// Ignored once another action has already started the close flow.
    /// </summary>
    public void OnClose()
    {
        if (!m_IsInCloseFlow)
        {
            CloseDialog();
        }
    }

    /// <summary>
    /// Marks the first-time flow as seen only if the player declines during it. It then raises the
    /// declined event and shortens the dimmer's disable delay so the backdrop fades out.
    /// </summary>
    public void DoQuitChoice()
    {
        if (m_IsInFTUE)
        {
            zCurrentUser.instance.setBool("HasSeenBuyMovesFTUE", true, UserDataStore.LocalAndServer);
        }

        ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.DeclinedMoreMoves, true));

        // Disable Darken Screen so that the backdrop will fade out
        ScreenDimmerTrigger trig = this.gameObject.GetComponent<ScreenDimmerTrigger>();
        // Requires a ScreenDimmerTrigger on this same object.
        trig.SetDisableDelay(0.25f);

        CloseDialog();
    }
    /// <summary>
    /// Raises the quit message once per close flow and then defers to the base close behaviour.
    /// When a buy, free-move or close action has already set the flag, no quit message is sent.
    /// </summary>
    public override bool DoCloseBehavior()
    {
        if (!m_IsInCloseFlow)
        {
            m_IsInCloseFlow = true;
            ZEventSystem.Raise(new UIMessageEvent("OutOfMovesQuit", 0, null));
        }
        
        return base.DoCloseBehavior();
    }
    /// <summary>
    /// Shared last step after buying or receiving free moves. It plays the button effect, raises
    /// the bought event, restarts the character music for every character except the excluded one,
    /// and closes after m_WaitTimeForEffects seconds.
    /// </summary>
    public void DoPlayOnChoice()
    {
        if (m_ButtonPressVFX != null)
        {
            m_ButtonPressVFX.SetActive(true);
        }

        ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.BoughtMoreMoves, true));

        if (Puzzle.get.GetCharacter() != Puzzle_Character.Character.Leonard)
        {
            SubsystemContainerSingleton<GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>().PlayMusic(Puzzle.get.GetMusicAssetFromCharacter());
        }

        // Set here whether or not the first-time flow was active, so any play-on ends the
        // first-time flow for later levels.
        zCurrentUser.instance.setBool("HasSeenBuyMovesFTUE", true, UserDataStore.LocalAndServer);
        StartCoroutine(crHoldForPurchase());
    }

    /// <summary>
    /// allow some time to play vfx before closing
    /// </summary>
    /// <returns></returns>
    IEnumerator crHoldForPurchase()
    {
        yield return new WaitForSeconds(m_WaitTimeForEffects);
        CloseDialog();
    }

    /// <summary>
    /// Listener registered in OnEnable. It reopens the dialog's actions after a purchase fails for
    /// lack of network.
    /// </summary>
    public void OnNetworkFailed(IAPFailedForNetwork e)
    {
        m_IsInCloseFlow = false;
    }

    /// <summary>
    /// Timed levels always buy the fixed time product. Move levels use the current impulse product,
    /// the same id Start uses for the price.
    /// </summary>
    string GetProductId()
    {
        if (Puzzle.get.puzzleLevelData.isTimed)
        {
            return "moretime";
        }
        else
        {
            return Puzzle.get.GetCurrentImpulsePurchaseId();
        }
    }

    /// <summary>
    /// Pairs with OnDestroy. It shows the banner ad, moves the first-time overlay last among its
    /// siblings so it draws on top, and registers the network-failure listener.
    /// </summary>
    void OnEnable()
    {
        zAdManager.instance.ShowBannerAd(BannerAdLocation.OUT_OF_ENERGY_DIALOG);

        if (m_CloseCallFtueInstance != null)
        {
            m_CloseCallFtueInstance.transform.SetAsLastSibling();
        }

        m_EventBank = new ZEventBank(
            ZEventBank.Listener<IAPFailedForNetwork>(OnNetworkFailed)
            );

        m_IsInCloseFlow = false;
    }

    /// <summary>
    /// Undoes OnEnable and ShowSoClose: it destroys the first-time overlay, hides the banner ad and
    /// removes the listener.
    /// </summary>
    void OnDestroy()
    {
        if (m_CloseCallFtueInstance != null)
        {
            GameObject.DestroyObject(m_CloseCallFtueInstance);
            m_CloseCallFtueInstance = null;
        }
        zAdManager.instance.HideBannerAd();

        m_EventBank.RemoveAll();
    }

    /// <summary>
    /// Takes the first matching objective kind in a fixed priority: score, dropper, digging, board
    /// reveal, matching piece, squirrel, then Norman light. Every branch picks the underage key
    /// when there is no user or the user is not of age. Only the score text takes an argument, the
    /// level's score goal.
    /// </summary>
    string GetObjectiveString()
    {
        ObjectiveManager objMgr = ObjectiveManager.get;
        string text = string.Empty;
        
        if (objMgr.CalcIsAnyActiveObjectiveOfType(Objective.Types.Score))
        {
            if (zCurrentUser.instance == null || !zCurrentUser.instance.IsOfAge)
            {
                text = PetsLocalization.Get(kStringLib, kUnderageScoreObjectiveText, Puzzle.get.puzzleLevelData.scoreGoal);
            }
            else
            {
                text = PetsLocalization.Get(kStringLib, kScoreObjectiveText, Puzzle.get.puzzleLevelData.scoreGoal);
            }
        }
        else if (objMgr.CalcIsAnyActiveObjectiveDropper())
        {
            if (zCurrentUser.instance == null || !zCurrentUser.instance.IsOfAge)
            {
                text = PetsLocalization.Get(kStringLib, kUnderageDropperObjectiveText);
            }
            else
            {
                text = PetsLocalization.Get(kStringLib, kDropperObjectiveText);
            }
        }
        else if (objMgr.CalcIsAnyActiveObjectiveOfType(Objective.Types.BoardDiggingAny))
        {
            if (zCurrentUser.instance == null || !zCurrentUser.instance.IsOfAge)
            {
                text = PetsLocalization.Get(kStringLib, kUnderageDigObjectiveText);
            }
            else
            {
                text = PetsLocalization.Get(kStringLib, kDigObjectiveText);
            }
        }
        else if (objMgr.IsAnyActiveObjectiveBoardReveal)
        {
            // The board reveal text depends on the hidden object type. Any type other than Cake or
            // Carrot logs an error and leaves the text empty.
            switch (Puzzle.get.m_pBoardRevealManager.GetHiddenType())
            {
                case BoardReveal.RevealObjectType.Cake:
                    if (zCurrentUser.instance == null || !zCurrentUser.instance.IsOfAge)
                    {
                        text = PetsLocalization.Get(kStringLib, kUnderageRevealCakeObjectiveText);
                    }
                    else
                    {
                        text = PetsLocalization.Get(kStringLib, kRevealCakeObjectiveText);
                    }
                    break;
                case BoardReveal.RevealObjectType.Carrot:
                    if (zCurrentUser.instance == null || !zCurrentUser.instance.IsOfAge)
                    {
                        text = PetsLocalization.Get(kStringLib, kUnderageRevealCarrotObjectiveText);
                    }
                    else
                    {
                        text = PetsLocalization.Get(kStringLib, kRevealCarrotObjectiveText);
                    }
                    break;
                default:
                    StaticLogEmitter.Error(LogGroups.UI, "UIOutOfMoves", "GetObjectiveString", "found an unknown reveal type.");
                    break;
            }
        }
        else if (objMgr.CalcIsAnyActiveObjectiveMatchingPieceType())
        {
            if (zCurrentUser.instance == null || !zCurrentUser.instance.IsOfAge)
            {
                text = PetsLocalization.Get(kStringLib, kUnderageMatchObjectiveText);
            }
            else
            {
                text = PetsLocalization.Get(kStringLib, kMatchObjectiveText);
            }
        }
        else if (objMgr.IsAnyActiveObjectiveSquirrel)
        {
            if (zCurrentUser.instance == null || !zCurrentUser.instance.IsOfAge)
            {
                text = PetsLocalization.Get(kStringLib, kUnderageSquirrelObjectiveText);
            }
            else
            {
                text = PetsLocalization.Get(kStringLib, kSquirrelObjectiveText);
            }
        }
        else if (objMgr.IsAnyActiveObjectiveNormanLight)
        {
            if (zCurrentUser.instance == null || !zCurrentUser.instance.IsOfAge)
            {
                text = PetsLocalization.Get(kStringLib, kUnderageLightObjectiveText);
            }
            else
            {
                text = PetsLocalization.Get(kStringLib, kLightObjectiveText);
            }
        }

        return text;
    }

    /// <summary>
    /// Acts only when the puzzle reports a close call. It may start the first-time flow, and it
    /// then replaces the out-of-moves panel with the so-close panel and a per-character message
    /// about the objectives still remaining.
    /// </summary>
    void ShowSoClose()
    {
        LocString so_close_text = null;


        if (Puzzle.get.IsCloseCall())
        {
            // The first-time flow starts only if the user has not seen it and the device has some
            // network reachability. It builds the overlay, sets its message, forces the global
            // first-time state, hides the end-game button and shows the buy arrow.
            if (!zCurrentUser.instance.getBool("HasSeenBuyMovesFTUE", false, UserDataStore.LocalAndServer) &&
                Application.internetReachability != NetworkReachability.NotReachable)
            {
                // begin ftue
                m_IsInFTUE = true;

                IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();

                m_CloseCallFtueInstance = UIPrefabber.Build(m_OutOfMovesFtuePrefab, this.gameObject);
                m_FTUEDialog = m_CloseCallFtueInstance.GetComponent<UISimpleDialog>();
                m_FTUEDialog.Init("", PetsLocalization.Get(kStringLib, "#OutOfMovesFTUE"));
                uiGlobal.forceInFTUE(true);

                m_EndGameButton.SetActive(false);
                m_BuyMovesArrow.SetActive(true);
                
            }
            else if (m_CloseCallFtueInstance != null)
            {
                // Otherwise any existing overlay is removed, so no first-time overlay stays on
                // screen.
                GameObject.DestroyObject(m_CloseCallFtueInstance);
                m_CloseCallFtueInstance = null;
            }


            ObjectiveManager om = ObjectiveManager.get;
            int totalObjectives = 0, remainingObjectives = 0;
            // Both counts are filled by reference, but only the remaining count is used.
            om.CalcTotalObjectiveCounts(ref totalObjectives, ref remainingObjectives);

            // Exactly one remaining objective selects the _Singular key; any other count, zero
            // included, uses the plural key. Each key receives the count as its argument. A
            // character not listed leaves the text null.
            if (remainingObjectives != 1)
            {

                switch (Puzzle.get.GetCharacter())
                {
                    case Puzzle_Character.Character.Chloe:
                        so_close_text = PetsLocalization.CreateLocString(kStringLib, "#SoCloseChloe", remainingObjectives);
                        break;
                    case Puzzle_Character.Character.Duke:
                        so_close_text = PetsLocalization.CreateLocString(kStringLib, "#SoCloseDuke", remainingObjectives);
                        break;
                    case Puzzle_Character.Character.Gidget:
                        so_close_text = PetsLocalization.CreateLocString(kStringLib, "#SoCloseGidget", remainingObjectives);
                        break;
                    case Puzzle_Character.Character.Leonard:
                        so_close_text = PetsLocalization.CreateLocString(kStringLib, "#SoCloseLeonard", remainingObjectives);
                        break;
                    case Puzzle_Character.Character.Max:
                        so_close_text = PetsLocalization.CreateLocString(kStringLib, "#SoCloseMax", remainingObjectives);
                        break;
                    case Puzzle_Character.Character.Mel:
                        so_close_text = PetsLocalization.CreateLocString(kStringLib, "#SoCloseMel", remainingObjectives);
                        break;
                    case Puzzle_Character.Character.Snowball:
                        so_close_text = PetsLocalization.CreateLocString(kStringLib, "#SoCloseSnowball", remainingObjectives);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (Puzzle.get.GetCharacter())
                {
                    case Puzzle_Character.Character.Chloe:
                        so_close_text = PetsLocalization.CreateLocString(kStringLib, "#SoCloseChloe_Singular", remainingObjectives);
                        break;
                    case Puzzle_Character.Character.Duke:
                        so_close_text = PetsLocalization.CreateLocString(kStringLib, "#SoCloseDuke_Singular", remainingObjectives);
                        break;
                    case Puzzle_Character.Character.Gidget:
                        so_close_text = PetsLocalization.CreateLocString(kStringLib, "#SoCloseGidget_Singular", remainingObjectives);
                        break;
                    case Puzzle_Character.Character.Leonard:
                        so_close_text = PetsLocalization.CreateLocString(kStringLib, "#SoCloseLeonard_Singular", remainingObjectives);
                        break;
                    case Puzzle_Character.Character.Max:
                        so_close_text = PetsLocalization.CreateLocString(kStringLib, "#SoCloseMax_Singular", remainingObjectives);
                        break;
                    case Puzzle_Character.Character.Mel:
                        so_close_text = PetsLocalization.CreateLocString(kStringLib, "#SoCloseMel_Singular", remainingObjectives);
                        break;
                    case Puzzle_Character.Character.Snowball:
                        so_close_text = PetsLocalization.CreateLocString(kStringLib, "#SoCloseSnowball_Singular", remainingObjectives);
                        break;
                    default:
                        break;
                }
            }

            m_SoClose.SetActive(true);

            m_SoCloseText.LocalizedString = so_close_text;
            
            m_OutOfMoves.SetActive(false);

            bool isOfAge = zCurrentUser.instance != null && zCurrentUser.instance.IsOfAge;

            // The extra so-close objects are shown only to of-age users.
            if (isOfAge)
            {
                for (int ii = 0; ii < m_OfAgeSoCloseObjects.Length; ++ii)
                {
                    UIGlobal.setActiveSafe(m_OfAgeSoCloseObjects[ii], true);
                }
            }
        }
    }
}
