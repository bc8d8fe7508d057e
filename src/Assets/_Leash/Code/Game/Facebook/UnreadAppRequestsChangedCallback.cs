/*
 * Callback delegate that receives the new count of unread app requests.
 */
namespace leash.game.facebook
{
	public delegate void UnreadAppRequestsChangedCallback(int unreadCount);
}
