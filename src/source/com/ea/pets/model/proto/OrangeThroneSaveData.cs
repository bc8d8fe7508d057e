using ProtoBuf;

namespace com.ea.pets.model.proto
{
	[ProtoContract]
	public class OrangeThroneSaveData : IExtensible
	{
		private IExtension m_Extension;

		[ProtoMember(1)]
		public long EventID { get; set; }

		[ProtoMember(2)]
		public long PreviouslyCompletedEventID { get; set; }

		[ProtoMember(3)]
		public int LevelsCompleted { get; set; }

		[ProtoMember(4)]
		public int AccumulatedMoves { get; set; }

		[ProtoMember(5)]
		public int AccumulatedCarrots { get; set; }

		[ProtoMember(6)]
		public int TierRewardsCollected { get; set; }

		[ProtoMember(7)]
		public bool HasDefeatedSnowball { get; set; }

		[ProtoMember(8)]
		public bool HasCollectedSnowballDefeatedRewards { get; set; }

		[ProtoMember(9)]
		public bool IsRoundInProgress { get; set; }

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref m_Extension, createIfMissing);
		}
	}
}
