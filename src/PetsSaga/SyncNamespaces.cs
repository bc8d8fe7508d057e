// Namespaces that the using directives of Sync.cs name: nothing else declares them, and nothing in them is used.
namespace leash.game.info
{
}
