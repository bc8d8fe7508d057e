/*
 * Decides which configured starter packs to offer the current user and records which ones they
 * have bought. Pack definitions come from the service app config. GetAvailablePacks drops packs
 * already bought and packs whose level range excludes the user's next level, unless a debug switch
 * offers every pack. Purchases are kept as a JSON list of product ids in user data that is saved
 * both locally and to the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using leash.core.debugmenu;
using leash.core.iap;
using leash.core.logging;
using leash.core.network;
using leash.core.subsystems;
using leash.game.progress;
using leash.game.usermanager;
using MiniJSON;

namespace leash.game.starterpack {
  
  public class StarterPackManager : ISubsystem, IStarterPackManager {
    /// <summary>
    /// Debug menu switch registered in Initialize with a default of false; when it is on,
    /// GetAvailablePacks returns every configured pack without filtering.
    /// </summary>
    private const string kDebugMenuKeyAllStarterPacksAvailable = "IAP/AllStarterPacksAvailable";

    private static LogEmitter Log {
      get { return s_Log; }
    }

    private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Util, "StarterPackManager");

    private IGAEServiceSubsystem m_GAE;
    private ICurrentUser m_CurrentUser;

    public Type[] GetDependencies() {
      return new Type[]{
        typeof(IGAEServiceSubsystem),
        typeof(IUserManager), //Current User
        typeof(IDebugMenuManager),
      };
    }

    public IEnumerator Initialize(SubsystemContainer container) {
      m_GAE = container.Get<IGAEServiceSubsystem>();
      m_CurrentUser = container.Get<IUserManager>().currentUser;

      IDebugMenuManager menu = container.Get<IDebugMenuManager>();
      menu.AddBool(kDebugMenuKeyAllStarterPacksAvailable, false);
      yield return InitializeResult.Success;
    }

    public void Shutdown() {
      m_GAE = null;
      m_CurrentUser = null;
    }

    /// <summary>
    /// Ignores null products and products whose Google id matches no configured pack; buying the
    /// same pack again stores its id only once.
    /// </summary>
    public void OnIAPProductPurchased(InAppPurchaseProduct product) {
      if (product == null) {
        return;
      }

      string mtxGoogleId = product.Google_ID;
      if (!IsStarterPack(mtxGoogleId)) {
        return;
      }

      SetPackAsPurchased(mtxGoogleId);
    }
    
    /// <summary>
    /// Clears the caller's list first, so the list is left empty when the config has no packs.
    /// </summary>
    public void GetAvailablePacks(List<StarterPackDTO> outPacks) {
      outPacks.Clear();

      List<StarterPackDTO> starterPacks = m_GAE.AppConfig.starterPacks;
      if (starterPacks == null) {
        return;
      }

      //Add everything if the debug menu's override is set
      if (GameSystems.Get<IDebugMenuManager>().GetBool(kDebugMenuKeyAllStarterPacksAvailable, false)) {
        outPacks.AddRange(starterPacks);
        return;
      }

      //Get ID info about the user
      LevelRuntime furthestUnlockedLevel = GameSystems.Get<IPlayerProgress>().GetFurthestUnlockedLevel();
      // Example: a furthest unlocked OverallLevelIndex of 4 gives currentLevel 5, which is then
      // checked against each pack's level range.
      int currentLevel = furthestUnlockedLevel.OverallLevelIndex + 1; //Show the pack for the next level

      List<string> purchasedStarterPacks = GetPurchasedIds();
      for (int i = 0, length = starterPacks.Count; i < length; i++) {
        StarterPackDTO curPack = starterPacks[i];

        //Skip this pack if the player has already purchased it
        if (purchasedStarterPacks.Contains(curPack.productGoogleId)) {
          continue;
        }

        //Skip this pack if it doesn't correspond to the user's current level
        if (curPack.minLevel > currentLevel || curPack.maxLevel < currentLevel) {
          // Bounds are inclusive: a pack with minLevel 3 and maxLevel 5 is kept for levels 3 to 5
          // and skipped at 6.
          continue;
        }

        outPacks.Add(curPack);
      }
    }

    /// <summary>
    /// Linear scan by exact string match; returns false when the config has no pack list.
    /// </summary>
    public bool IsStarterPack(string mtxGoogleId) {
      List<StarterPackDTO> starterPacks = m_GAE.AppConfig.starterPacks;
      if (starterPacks != null) {
        for (int j = 0, count = starterPacks.Count; j < count; j++) {
          StarterPackDTO serverPack = starterPacks[j];
          if (serverPack.productGoogleId == mtxGoogleId) {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Returns an empty list when the stored value cannot be parsed or is not a JSON array; entries
    /// that are not strings are logged and dropped.
    /// </summary>
    private List<string> GetPurchasedIds() {
      List<string> ids = new List<string>();

      string serializedList = m_CurrentUser.getString("PurchasedStarterPackIds", "[]", UserDataStore.LocalAndServer);           
      List<object> deserializedObjects = null;
      try {
        // Parse exceptions are swallowed; a thrown exception and a non-array result both leave
        // null and take the warning path below.
        deserializedObjects = Json.Deserialize(serializedList) as List<object>;
      } catch (Exception) { }
      if (deserializedObjects == null) {
        Log.Warning("GetPurchasedIds", "Failed to parse json: {0}", serializedList);
        return ids;
      }

      for (int i = 0, length = deserializedObjects.Count; i < length; i++) {
        object curObject = deserializedObjects[i];
        string curId = curObject as string;
        if (curId == null) {
          Log.Warning("GetPurchasedIds", "id entry is not a string: {0}", curObject);
          continue;
        }
        ids.Add(curId);
      }
      return ids;
    }

    private void SavePurchasedIds(List<string> ids) {
      string serializedIds = Json.Serialize(ids);
      m_CurrentUser.setString("PurchasedStarterPackIds", serializedIds, UserDataStore.LocalAndServer);
      m_CurrentUser.save(UserDataStore.LocalAndServer, "Saving Purchased Starter Pack IDs");
    }

    /// <summary>
    /// Reads the stored list, adds the id and writes the list back; the save is skipped when the id
    /// is already present, so no duplicates build up.
    /// </summary>
    private void SetPackAsPurchased(string id) {
      List<string> orderIds = GetPurchasedIds();
      if (!orderIds.Contains(id)) {
        orderIds.Add(id);
        SavePurchasedIds(orderIds);
      }
    }
  }

  /// <summary>
  /// Config entry for one pack; the parameterless constructor gives id "0" and a level range of 0
  /// to 0.
  /// </summary>
  public class StarterPackDTO {
    public readonly string productGoogleId;
    public readonly int minLevel;
    public readonly int maxLevel;

    public StarterPackDTO() {
      productGoogleId = "0";
      minLevel = 0;
      maxLevel = 0;
    }

    public StarterPackDTO(string googleId, int minLevel, int maxLevel) {
      productGoogleId = googleId;
      this.minLevel = minLevel;
      this.maxLevel = maxLevel;
    }
  }
}
