using System.Collections.Generic;
using ProtoBuf;

namespace com.ea.pets.model.proto
{
	[ProtoContract]
	public class PlayerProgressSaveData : IExtensible
	{
		private IExtension m_Extension;

		[ProtoMember(1)]
		public List<ChapterSaveData> Chapters { get; } = new List<ChapterSaveData>();

		[ProtoMember(2)]
		public OrangeThroneSaveData OrangeThrone { get; set; }

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref m_Extension, createIfMissing);
		}
	}
}
