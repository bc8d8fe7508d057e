/*
 * Converts app request data to and from the JSON string carried in a Facebook app request. Only
 * gift data is encoded, as a life count plus a request flag. Decoding reverses this and turns an
 * empty string into an invite. Where it can, it reports bad input through a DeserializeResult
 * instead of throwing.
 */
using System;
using System.Collections.Generic;

using leash.core.facebook;

namespace leash.game.facebook
{
	internal struct AppRequestEncodingRenrobex
	{
		public string MakeDataString(LeashAppRequestData request)
		{
			// Anything other than gift data, such as an invite, encodes as an empty string, and
			// Deserialize maps that back to an invite.
			GiftAppRequestData giftAppRequestData = request as GiftAppRequestData;
			if (giftAppRequestData == null)
			{
				return string.Empty;
			}

			// Example: a gift request for 3 lives gives {"life":3,"isrequest":true}. The gift type
			// is not written, so decoding always rebuilds a life gift.
			return string.Format(
				"{{\"life\":{0},\"isrequest\":{1}}}",
				giftAppRequestData.Quantity,
				giftAppRequestData.IsRequest ? "true" : "false");
		}

		public DeserializeResult Deserialize(string data, out IAppRequestData request)
		{
			request = null;

			if (string.IsNullOrEmpty(data))
			{
				request = new InviteAppRequestData();
				return new DeserializeResult(true, string.Empty);
			}

			IDictionary<string, object> deserialized = null;
			try
			{
				// Parser exceptions are swallowed here. The null check below turns them, and any
				// JSON that is not an object, into a failure result.
				deserialized = MiniJSON.Json.Deserialize(data) as IDictionary<string, object>;
			}
			catch (Exception)
			{
			}

			if (deserialized == null)
			{
				return new DeserializeResult(false, "Failed to parse app request data: " + data);
			}

			int lifeQuantity = 0;
			bool isRequest = false;
			try
			{
				// parse life quantity and whether or not this data is a gift request or received gift
				lifeQuantity = Convert.ToInt32(deserialized["life"]);
				// A JSON null for isrequest counts as false, while a missing key throws and is
				// caught below.
				isRequest = (bool)(deserialized["isrequest"] ?? false);
			}
			catch (Exception e)
			{
				// Only a missing key or a wrong value type becomes a failure result. Any other
				// exception, such as one from a non-numeric "life" string, is rethrown to the
				// caller.
				if (e is System.Collections.Generic.KeyNotFoundException ||
					e is InvalidCastException)
				{
					return new DeserializeResult(false, "Failed to parse app request from deserialized dict. data: " + data);
				}

				throw;
			}

			if (isRequest)
			{
				request = new GiftRequestedAppRequestData(zFriendFlixUser.GiftTypes.life, lifeQuantity);
			}
			else
			{
				request = new GiftReceivedAppRequestData(zFriendFlixUser.GiftTypes.life, lifeQuantity);
			}

			return new DeserializeResult(true, string.Empty);
		}
	}
}
