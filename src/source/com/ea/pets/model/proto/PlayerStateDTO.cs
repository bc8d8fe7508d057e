using System.Collections.Generic;
using ProtoBuf;

namespace com.ea.pets.model.proto
{
	[ProtoContract]
	public class PlayerStateDTO : IExtensible
	{
		private IExtension m_Extension;

		[ProtoMember(1)]
		public int LastCompletedLevelIndex { get; set; }

		[ProtoMember(2)]
		public List<int> LevelHighScores { get; } = new List<int>();

		[ProtoMember(3)]
		public List<int> LevelStarCounts { get; } = new List<int>();

		[ProtoMember(4)]
		public List<int> PetSeenCounts { get; } = new List<int>();

		[ProtoMember(5)]
		public string Powerups { get; set; }

		[ProtoMember(6)]
		public List<PlayerGameLog> GameLogs { get; } = new List<PlayerGameLog>();

		[ProtoMember(7)]
		public string SwrveUserId { get; set; }

		[ProtoMember(8)]
		public byte[] ExtendedPlayerState { get; set; }

		[ProtoMember(9)]
		public ChaseManagerDTO ChaseData { get; set; }

		[ProtoMember(10)]
		public List<string> PetUnlocksSeen { get; } = new List<string>();

		[ProtoMember(11)]
		public DialogManagerSaveData DialogManagerSaveData { get; set; }

		[ProtoMember(12)]
		public PlayerProgressSaveData PlayerProgress { get; set; }

		[ProtoMember(13)]
		public PlayerLivesDTO PlayerLives { get; set; }

		[ProtoMember(14)]
		public bool HasReceivedScratchReward { get; set; }

		[ProtoMember(15)]
		public bool IgnoreProgressValidation { get; set; }

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref m_Extension, createIfMissing);
		}
	}
}
