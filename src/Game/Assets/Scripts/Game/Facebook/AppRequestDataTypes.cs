/*
 * Defines the payloads sent with app requests: invites, gift requests and sent gifts. Each one
 * supplies the localized message shown with it, and gifts also carry a gift type and a quantity.
 * Every payload builds its data string through the registered IAppRequestDataManager, and the
 * matching decoder rebuilds the concrete classes here from that string.
 */
using leash.core.facebook;
using leash.core.subsystems;

using leash.game.localization;

namespace leash.game.facebook
{
	public abstract class GiftAppRequestData : LeashAppRequestData
	{
		public GiftAppRequestData(zFriendFlixUser.GiftTypes giftType, int quantity)
		{
			GiftType = giftType;
			Quantity = quantity;
		}

		public zFriendFlixUser.GiftTypes GiftType { get; private set; }
		public int Quantity { get; private set; }
		/// <summary>
		/// Sets the "isrequest" flag written by the encoder, and so decides which subclass the
		/// decoder creates on the receiving side.
		/// </summary>
		public abstract bool IsRequest { get; }
	}

	internal class GiftRequestedAppRequestData : GiftAppRequestData
	{
		public GiftRequestedAppRequestData(zFriendFlixUser.GiftTypes giftType, int quantity)
			: base(giftType, quantity)
		{
		}
		
		public static string Title
		{
			get
			{
				return PetsLocalization.Get("strings", "#Ask_For_Lives");
			}
		}

		public override string Message
		{
			get
			{
				// assumes this is always for life gift type
				string senderName = string.Empty;
				// The sender is the logged-in user. With no Facebook manager or no logged-in user,
				// the name stays empty and is still passed to the localized text.
				IFacebookManager facebook = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
				if (facebook != null)
				{
					User sender = facebook.LoggedInUser;
					{
						if (sender != null)
						{
							senderName = sender.FullName;
						}
					}
				}

				return PetsLocalization.Get(
					"strings",
					"#UI_LifeRequested_Desc",
					senderName);
			}
		}

		public override bool IsRequest
		{
			get
			{
				return true;
			}
		}
	}

	public class GiftReceivedAppRequestData : GiftAppRequestData
	{
		public GiftReceivedAppRequestData(zFriendFlixUser.GiftTypes type, int quantity)
			: base(type, quantity)
		{
		}

		/// <summary>
		/// Reads the recipient's first name, so toUser must not be null.
		/// </summary>
		public static string MakeSingleRecipientTitle(User toUser)
		{
			return PetsLocalization.Get(
				"strings",
				"#UI_LifeRequested_Desc",
				toUser.FirstName);
		}

		public static string MultipleRecipientTitle
		{
			get
			{
				return PetsLocalization.Get("strings", "#UI_LifeRequested");
			}
		}

		public override string Message
		{
			get
			{
				string giftSpriteName = zFriendFlixUser.getGiftString(GiftType, Quantity);

				// A quantity of 1, 0 or below takes the singular text, and only counts above 1
				// take the plural.
				if (Quantity > 1)
				{
					return PetsLocalization.Get(
						"strings",
						"#Facebook_SendGiftMessage_GenericPlural",
						giftSpriteName);
				}
				else
				{
					return PetsLocalization.Get(
						"strings",
						"#Facebook_SendGiftMessage_GenericSingular",
						giftSpriteName);
				}
			}
		}

		public override bool IsRequest
		{
			get
			{
				return false;
			}
		}
	}

	/// <summary>
	/// An invite carries no data: the encoder returns an empty string for it, and an empty string
	/// decodes back to an invite.
	/// </summary>
	internal class InviteAppRequestData : LeashAppRequestData
	{
		public InviteAppRequestData()
		{
		}

		public static string Title
		{
			get
			{
				return PetsLocalization.Get("strings", "#Pets_FB_Invite_Title");
			}
		}

		public override string Message
		{
			get
			{
				return PetsLocalization.Get("strings", "#Pets_FB_Invite_Message");
			}
		}
	}

	/// <summary>
	/// Base of every payload here. GetData looks up IAppRequestDataManager from the game systems
	/// singleton on every call, so it can only be used once that subsystem is registered.
	/// </summary>
	public abstract class LeashAppRequestData : IAppRequestData
	{
		protected LeashAppRequestData()
		{
		}

		public abstract string Message { get; }

		public string GetData()
		{
			// this feels a little weird, but it's to keep the serialization in one place
			return SubsystemContainerSingleton<GameSystems>.Get<IAppRequestDataManager>().MakeDataString(this);
		}
	}
}
