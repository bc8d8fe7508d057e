using ProtoBuf;

namespace com.ea.pets.model.proto
{
	[ProtoContract]
	public class DialogSaveData : IExtensible
	{
		private IExtension m_Extension;

		[ProtoMember(1)]
		public int DialogType { get; set; }

		[ProtoMember(2)]
		public int ViewCount { get; set; }

		[ProtoMember(3)]
		public long LastViewedTime { get; set; }

		[ProtoMember(4)]
		public int SessionsSinceLastViewed { get; set; }

		[ProtoMember(5)]
		public int SessionsSinceVersionUpdate { get; set; }

		[ProtoMember(6)]
		public int MaxLevelWhenShown { get; set; }

		[ProtoMember(7)]
		public string AppVersion { get; set; }

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref m_Extension, createIfMissing);
		}
	}
}
