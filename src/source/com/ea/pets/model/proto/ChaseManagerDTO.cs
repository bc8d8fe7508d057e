using System.Collections.Generic;
using ProtoBuf;

namespace com.ea.pets.model.proto
{
	[ProtoContract]
	public class ChaseManagerDTO : IExtensible
	{
		private IExtension m_Extension;

		[ProtoMember(1)]
		public List<ChaseObjectDTO> ChaseObjects { get; } = new List<ChaseObjectDTO>();

		[ProtoMember(2)]
		public int LastSeenChaseID { get; set; }

		[ProtoMember(3)]
		public bool HasCompletedOneChase { get; set; }

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref m_Extension, createIfMissing);
		}
	}
}
