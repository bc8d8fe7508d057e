/*
 * Declares per-friend life gifting: whether lives can be sent, recording a send, and the wait
 * left.
 */
using System;
using leash.core.subsystems;

namespace leash.game.facebook
{
	public interface IGiftManager : ISubsystem
	{
		bool CanSendLivesToFriend(string friendId);

		void SetLivesSentToFriend(string friendId);

		TimeSpan GetTimeUntilFriendCanBeGifted(string friendId);
	}
}
