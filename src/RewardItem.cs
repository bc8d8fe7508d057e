using System;
using leash.core.logging;

/** @class RewardItem
 *  A reward item built from the configured reward item definitions.
 */
[Serializable]
public class RewardItem
{
	private static LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Game, typeof(RewardItem).Name);

    public string m_ItemId;
    public int    m_Quantity;
    public zFriendFlixUser.GiftTypes m_GiftType;
    /** @property   IsAllowed
     *  Returns true if the sent RewardItem is allowed, false otherwise.
     */
    public bool                      IsAllowed { get { return zFriendFlixUser.isGiftAllowed( this.m_GiftType ); } }



	private LogEmitter Log { get { return s_LogEmitter; } }


    /** @constructor <const> RewardItem( zFriendFlixUser.GiftTypes, int )
     *  Constructs a valid Plain RewardItem.
     * @param giftType          zFriendFlixUser.GiftTypes
     * @param quantity          int
     */
    public RewardItem( zFriendFlixUser.GiftTypes giftType, int quantity )
    {
        // A Plain item has an empty id, so Initialize always logs its warning here.
        Initialize( string.Empty, quantity, giftType );
    }
    /** @constructor <const> RewardItem( RewardItemDefinition )
     *  Constructs a valid Plain RewardItem.
     * @param def               RewardItemDefinition
     */
	public RewardItem(leash.core.config.model.RewardItemDefinition def)
	{
		// A null definition logs an error and leaves a null id, zero quantity and the default gift
		// type.
		if (def != null)
		{
			// The raw itemType number becomes the gift type as is.
			Initialize(def.itemId ?? string.Empty, def.quantity, (zFriendFlixUser.GiftTypes)def.itemType);
		}
		else
		{
			Log.Error("RewardItem", "Unable to construct RewardItem: RewardItemDefinition def is null.");
		}
	}
    /** @constructor <const> RewardItem( string )
     *  Constructs a valid RewardItem from the definition with the sent id.
     * @param rewardItemId      string
     */
    public RewardItem( string rewardItemId )
    {
		// The first definition with a matching non-empty id wins. A null or empty rewardItemId
		// never matches, so the item keeps its defaults.
		var itemDefinitions = leash.core.network.GAEHelper.AppConfig.rewardItems;

        if(itemDefinitions != null)
        {
			leash.core.config.model.RewardItemDefinition myDefinition = null;

			// Find RewardItemDefinition matching sent rewardItemId
			foreach (var def in itemDefinitions)
			{
				if (!string.IsNullOrEmpty(def.itemId))
				{					
					if (rewardItemId == def.itemId)
					{
						myDefinition = def;
						break;
					}
				}
			}

			if(myDefinition != null)
			{
				this.Initialize(myDefinition.itemId, myDefinition.quantity, (zFriendFlixUser.GiftTypes)myDefinition.itemType);
			}
			else
			{
				Log.Error("RewardItem", "Unable to construct RewardItem: could not find RewardItemDefinition corresponding to rewardItemId: {0}", rewardItemId);
			}
        }
        else
        {
			Log.Error("RewardItem", "Unable to construct RewardItem: rewardItemDefinitions is null.");
        }
    }

    /// <summary>
    /// A null id is stored as empty, but both null and empty ids log the warning.
    /// </summary>
    private void Initialize(string itemId, int quantity, zFriendFlixUser.GiftTypes giftType)
    {
        this.m_ItemId       = itemId ?? string.Empty;
        this.m_Quantity     = quantity;
        this.m_GiftType     = giftType;

		if (string.IsNullOrEmpty(itemId))
		{
			Log.Warning("Initialize", "itemId is null or empty");
		}
    }
}
