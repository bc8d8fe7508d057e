using System.Collections.Generic;
using ProtoBuf;

namespace com.ea.pets.model.proto
{
	[ProtoContract]
	public class DialogManagerSaveData : IExtensible
	{
		private IExtension m_Extension;

		[ProtoMember(1)]
		public List<DialogSaveData> DialogSaves { get; } = new List<DialogSaveData>();

		[ProtoMember(2)]
		public int LastTransitionHelpIndex { get; set; }

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref m_Extension, createIfMissing);
		}
	}
}
