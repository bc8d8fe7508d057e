// Namespaces that the using directives of MapHud.cs name: nothing else declares them, and nothing in them is used.
namespace leash.game.facebook.requests
{
}
namespace leash.game.network
{
}
