// Namespaces that the using directives of PuzzleMovesEvent.cs name: nothing else declares them, and nothing in them is used.
namespace leash.core.localization.core
{
}
