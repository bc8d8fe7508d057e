/*
 * Declares the message center: an unread app request count with a change event, invites received,
 * marking all requests read, and adding pending gifts.
 */
using leash.core.subsystems;

namespace leash.game.facebook
{
	public interface IMessageCenterManager : ISubsystem
	{
		event UnreadAppRequestsChangedCallback UnreadRequestsChanged;

		int UnreadAppRequestCount { get; }

		int InvitesReceived { get; }

		void MarkAllRequestsAsRead();

		void AddPendingGiftForRequest(leash.core.facebook.AppRequest<GiftAppRequestData> request);
	}
}
