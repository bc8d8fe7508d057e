using System.Collections.Generic;
using ProtoBuf;

namespace com.ea.pets.model.proto
{
	[ProtoContract]
	public class PlayerScoresRequest : IExtensible
	{
		private IExtension m_Extension;

		[ProtoMember(1)]
		public List<string> UserIds { get; } = new List<string>();

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref m_Extension, createIfMissing);
		}
	}
}
