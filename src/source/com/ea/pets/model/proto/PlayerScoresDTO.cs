using System.Collections.Generic;
using ProtoBuf;

namespace com.ea.pets.model.proto
{
	[ProtoContract]
	public class PlayerScoresDTO : IExtensible
	{
		private IExtension m_Extension;

		[ProtoMember(1)]
		public string UserId { get; set; }

		[ProtoMember(2)]
		public List<int> LevelHighScores { get; } = new List<int>();

		[ProtoMember(3)]
		public PlayerProgressSaveData PlayerProgress { get; set; }

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref m_Extension, createIfMissing);
		}
	}
}
