using ProtoBuf;

namespace com.ea.pets.model.proto
{
	[ProtoContract]
	public class LevelSaveData : IExtensible
	{
		private IExtension m_Extension;

		[ProtoMember(1)]
		public int Scores { get; set; }

		[ProtoMember(2)]
		public int Stars { get; set; }

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref m_Extension, createIfMissing);
		}
	}
}
