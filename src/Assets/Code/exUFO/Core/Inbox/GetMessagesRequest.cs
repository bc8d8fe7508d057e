/*
 * Request body naming the receivers whose inbox messages to fetch, plus a hash, serialized under
 * JsonName keys.
 */
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

namespace leash.core.inbox
{
	public class GetMessagesRequest
	{
		[JsonName("hash")]
		public string Hash { get; set; }

		[JsonName("receivers")]
		public List<MessageUserId> Receivers { get; set; }
	}
}
