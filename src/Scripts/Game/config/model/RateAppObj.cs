/*
 * Three boolean flags as public fields, one for each game moment named by its field.
 */
using ProtoBuf;

namespace leash.core.config.model
{
	public class RateAppObj
	{
		public bool levelUp;
		public bool xpPayout;
		public bool villainCutscene;
	}
}
