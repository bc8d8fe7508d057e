// Namespaces that the using directives of ClosePopupDialogEvent.cs, UIInviteFriendItem.cs, UIInviteFriends.cs and UILoggedInObjects.cs name: nothing else declares them, and nothing in them is used.
namespace com.ea.leash.events
{
}
