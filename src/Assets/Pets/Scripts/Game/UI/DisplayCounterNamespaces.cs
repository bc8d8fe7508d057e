// Namespaces that the using directives of DisplayCounter.cs and FriendsLeaderboard.cs name: nothing else declares them, and nothing in them is used.
namespace com.ea.corona.zGlobal.zEvents.zUserEvents
{
}
