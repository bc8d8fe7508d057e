// Namespaces that the using directives of PauseMenu.cs name: nothing else declares them, and nothing in them is used.
namespace leash.game.eventManager
{
}
