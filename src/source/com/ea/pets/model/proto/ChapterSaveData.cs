using System.Collections.Generic;
using ProtoBuf;

namespace com.ea.pets.model.proto
{
	[ProtoContract]
	public class ChapterSaveData : IExtensible
	{
		private IExtension m_Extension;

		[ProtoMember(1)]
		public List<LevelSaveData> Levels { get; } = new List<LevelSaveData>();

		[ProtoMember(2)]
		public List<LevelSaveData> ChallengeLevels { get; } = new List<LevelSaveData>();

		[ProtoMember(3)]
		public bool GatePassed { get; set; }

		[ProtoMember(4)]
		public long GateCompletionTime { get; set; }

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref m_Extension, createIfMissing);
		}
	}
}
