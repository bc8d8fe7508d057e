/*
 * Event payload classes derived from ZGameEvent, each carrying constructor arguments for listeners
 * to read. Most copy their parameters straight into public fields or private-set properties. A few
 * fill in defaults: the system dialogs look up localized button captions through PetsLocalization
 * when given an empty string, and the FTUE and dialog events always expose their messages as a
 * list. The classes with empty bodies carry no data and signal by their type alone.
 */
using System.Collections.Generic;
using UnityEngine;
using leash.core.facebook;
using leash.core.localization.ui;

//============================================================================
// Animate Snapshot to Chaser Commodity starts
//============================================================================
public class AnimateToTargetEvent : ZGameEvent
{
   /// <summary>
   /// Names the animation variant a listener should play; this class only carries the value and
   /// does not act on it.
   /// </summary>
   public enum eAnimType
   {
      PuzzleToHUDAB,
      PuzzleToHUDAB_score,
      PuzzleToHUDAB_objectivespin,
      PuzzleToHUDAB_draggablecollect,
      PuzzleToHUDAB_droppercollect,
      HUDToPuzzle_doggybagreward,
      PuzzleToHUDAB_addtime,
      DailyRewards_Key,
      DailyRewards_ChestReward,
      SplashToPuzzlePiece,
      Special_VacuumToColorBomb,
      SpecialOrderToPuzzlePiece,
      CakeToHUDAB,
      SpecialOrderToHUDAB,
      BubbleToPuzzlePiece,
      DooberToMapHUD,
      OT_doober
   }

   /// <summary>
   /// Captures the object to move, where it starts and ends, and the parent it animates under. When
   /// omitted, animType is PuzzleToHUDAB, disableParticles is true, and doNotDestroyProp and
   /// zeroScaleForFirstFrame are false.
   /// </summary>
   public AnimateToTargetEvent(GameObject goProp, Transform tStart, Transform tEnd, Transform tAnimParent, eAnimType animType = eAnimType.PuzzleToHUDAB, bool disableParticles = true, bool doNotDestroyProp = false, bool bZeroScaleForFirstFrame = false)
   {
      prop = goProp;
      startPosition = tStart;
      endPosition = tEnd;
      animParent = tAnimParent;
      this.animType = animType;
      this.disableParticles = disableParticles;
      this.doNotDestroyProp = doNotDestroyProp;
      zeroScaleForFirstFrame = bZeroScaleForFirstFrame;
   }

   public GameObject prop { get; private set; }
   public Transform startPosition { get; private set; }
   public Transform endPosition { get; private set; }
   public Transform animParent { get; private set; }
   public eAnimType animType { get; private set; }
   public bool disableParticles;
   /// <summary>
   /// The only property with a public setter, and the constructor never assigns it, so it stays
   /// null until other code sets it.
   /// </summary>
   public AnimationConnector animationConnector { get; set; }
   public bool doNotDestroyProp;
   public bool zeroScaleForFirstFrame;
}

public class AnimateToTargetCompleteEvent : ZGameEvent
{
   /// <summary>
   /// Carries the same prop and end transform as the request event, so a listener can match a
   /// finished animation to its object.
   /// </summary>
   public AnimateToTargetCompleteEvent(GameObject goProp, Transform tEnd)
   {
      prop = goProp;
      this.tEnd = tEnd;
   }

   public GameObject prop { get; private set; }
   public Transform tEnd { get; private set; }
}
//============================================================================
// Animate Snapshot to Chaser Commodity ends
//============================================================================

public class DisplayScreenWipe : ZGameEvent
{
   /// <summary>
   /// Pairs the callback with the auto-dismiss flag; this class does not invoke the callback.
   /// </summary>
   public DisplayScreenWipe( UIScreenWipe.readyToLoadCallback callback, bool bAutoDismiss )
   {
      m_Callback = callback;
      m_AutoDismiss = bAutoDismiss;
   }

   public UIScreenWipe.readyToLoadCallback m_Callback;
   public bool m_AutoDismiss;
}

public class DisplayBannerNotification : ZGameEvent
{
   public DisplayBannerNotification( string sMsg, UIBannerNotification.BannerNotificationCallback callback )
   {
      m_Msg = sMsg;
      m_Callback = callback;
   }

   public string m_Msg;
   public UIBannerNotification.BannerNotificationCallback m_Callback;
}

public class DisplayYesNoSystemDialog : ZGameEvent
{
   public delegate void YesNoDialogCallback( bool bResponse );

   public string m_Title;
   public string m_Msg;
   public string m_Yes;
   public string m_No;
   public YesNoDialogCallback m_Callback;

   /// <summary>
   /// An empty sYesButton or sNoButton falls back to the localized "#UI_Alert_Yes" or
   /// "#UI_Alert_No" entry. Both strings must be non-null, because their Length is read. The
   /// callback defaults to null.
   /// </summary>
   public DisplayYesNoSystemDialog( string sTitle, string sMsg, string sYesButton = "", string sNoButton = "", YesNoDialogCallback callback = null )
   {
      m_Title = sTitle;
      m_Msg = sMsg;
      m_Yes = sYesButton.Length > 0 ? sYesButton : leash.game.localization.PetsLocalization.Get("strings", "#UI_Alert_Yes");
      m_No = sNoButton.Length > 0 ? sNoButton : leash.game.localization.PetsLocalization.Get("strings", "#UI_Alert_No");
      m_Callback = callback;
   }
}

public class DisplayOkSystemDialog : ZGameEvent
{
   public string m_Title;
   public string m_Msg;
   public string m_Ok;

   /// <summary>
   /// An empty sOkButton falls back to the localized "#UI_OK" entry, read from the same "strings"
   /// table as the yes/no dialog. The argument must be non-null, because its Length is read.
   /// </summary>
   public DisplayOkSystemDialog( string sTitle, string sMsg, string sOkButton = "" )
   {
      m_Title = sTitle;
      m_Msg = sMsg;
      m_Ok = sOkButton.Length > 0 ? sOkButton : leash.game.localization.PetsLocalization.Get("strings", "#UI_OK");
   }
}

public class ShowCoinStoreEvent : ZGameEvent
{
   public bool m_bWithChefShop;
   public int m_iMissingAmount;

   /// <summary>
   /// With no arguments, the event asks for the store without the chef shop and with a missing
   /// amount of 0.
   /// </summary>
   public ShowCoinStoreEvent(bool bWithChefShop = false, int iMissingAmount = 0)
   {
      m_bWithChefShop = bWithChefShop;
      m_iMissingAmount = iMissingAmount;
   }
}

public class HideCoinStoreEvent : ZGameEvent {}

public class DisplayFTUEEvent : ZGameEvent
{
   /// <summary>
   /// Wraps the single message in a new one-element list, so both constructors expose m_sMsg the
   /// same way. The offset defaults to (0, 0) and the tap hint defaults to shown.
   /// </summary>
   public DisplayFTUEEvent(string msg, bool bBlock, UITutorialDialog.DialogDoneCallback callback, Sprite customSprite = null, bool bShowTap = true, Vector2 offset = new Vector2())
   {
      m_sMsg = new List<string>();
      m_sMsg.Add(msg);
      m_Blocking = bBlock;
      m_Callback = callback;
      m_ShowTap = bShowTap;
      m_CustomIcon = customSprite;
      m_Offset = offset;
   }

   public DisplayFTUEEvent(List<string> msg, bool bBlock, UITutorialDialog.DialogDoneCallback callback, Sprite customSprite = null, bool bShowTap = true, Vector2 offset = new Vector2())
   {
      // Keeps a reference to the caller's list rather than a copy, so later edits to that list
      // show up in m_sMsg.
      m_sMsg = msg;
      m_Blocking = bBlock;
      m_Callback = callback;
      m_ShowTap = bShowTap;
      m_CustomIcon = customSprite;
      m_Offset = offset;
   }

   public List<string> m_sMsg;
   public bool m_Blocking;
   public UITutorialDialog.DialogDoneCallback m_Callback;
   public bool m_ShowTap;
   public Sprite m_CustomIcon;
   public Vector2 m_Offset;
}

public class DismissFTUE : ZGameEvent {}

public class DisplayDialogEvent : ZGameEvent
{
   public DisplayDialogEvent(string sMsg, float fAutoScrollTime, Transform dialogTransform, UITutorialDialog.DialogDoneCallback callback)
   {
      // m_Msg is created by its field initializer before this body runs, so Add is safe here.
      m_Msg.Add(sMsg);
      m_AutoScrollTime = fAutoScrollTime;
      m_DialogTransform = dialogTransform;
      m_Callback = callback;
   }

   public DisplayDialogEvent(string[] sMsgs, float fAutoScrollTime, Transform dialogTransform, UITutorialDialog.DialogDoneCallback callback)
   {
      // Copies each line into this event's own list in array order, so later changes to sMsgs do
      // not affect m_Msg.
      foreach(string line in sMsgs)
      {
         m_Msg.Add(line);
      }
      m_AutoScrollTime = fAutoScrollTime;
      m_DialogTransform = dialogTransform;
      m_Callback = callback;
   }

   public List<string> m_Msg = new List<string>();
   public float m_AutoScrollTime;
   public Transform m_DialogTransform;
   public UITutorialDialog.DialogDoneCallback m_Callback;
}

public class ShowBusyDialogEvent : ZGameEvent
{
   /// <summary>
   /// By default the event shows the hardware wait dialog and the tint; only bShow is required.
   /// </summary>
   public ShowBusyDialogEvent(bool bShow, bool ShowHardwareWaitDialog = true, bool bShowTint = true)
   {
      m_bShow = bShow;
      m_bShowHardwareWaitDialog = ShowHardwareWaitDialog;
      m_bShowTint = bShowTint;
   }

   public bool m_bShow;
   public bool m_bShowHardwareWaitDialog;
   public bool m_bShowTint;
}

public class ShowConnectionRequiredEvent : ZGameEvent {}

public class ShowUpdateEvent : ZGameEvent { }

public class ModalDialogEvent : ZGameEvent
{
   public ModalDialogEvent(bool bModalEnabled )
   {
      modalEnabled = bModalEnabled;
   }

   public bool modalEnabled { get; private set; }
}

public class DisplayBillboardEvent : ZGameEvent
{
   public string m_scope;

   public DisplayBillboardEvent(string scope)
   {
      m_scope = scope;
   }
}

public class PowerupPurchaseResult : ZGameEvent
{
   public PowerupPurchaseResult(bool success, int totalPurchaseCents, PowerupInventoryItem item)
   {
      m_Success = success;
      m_TotalPurchaseCents = totalPurchaseCents;
      m_Item = item;
   }

   public bool m_Success;
   public int m_TotalPurchaseCents;
   public PowerupInventoryItem m_Item;
}

public class PowerupPurchaseCanceled : ZGameEvent {}

public class ShowForPopupDestroy : ZGameEvent {}

public class RemoveChaseObjectEvent : ZGameEvent
{
   public RemoveChaseObjectEvent(int levelIndex)
   {
      m_LevelIndex = levelIndex;
   }

   public int m_LevelIndex;
}

public class IAPFailedForNetwork : ZGameEvent {}
