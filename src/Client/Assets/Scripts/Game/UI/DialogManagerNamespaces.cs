// Namespaces that the using directives of DialogManager.cs name: nothing else declares them, and nothing in them is used.
namespace leash.game.puzzle.localization
{
}
