/*
 * Request body for creating an inbox message; the JsonName attributes set the camelCase JSON keys,
 * and ExpirationDate is a plain long.
 */
using Pathfinding.Serialization.JsonFx;

namespace leash.core.inbox
{
	public class CreateMessageRequest
	{
		[JsonName("template")]
		public string Template { get; set; }

		[JsonName("sender")]
		public MessageUserId Sender { get; set; }

		[JsonName("receiver")]
		public MessageUserId Receiver { get; set; }

		[JsonName("expirationDate")]
		public long ExpirationDate { get; set; }

		[JsonName("gameData")]
		public string GameData { get; set; }
	}
}
