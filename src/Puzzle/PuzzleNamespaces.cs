// Namespaces that the using directives of Puzzle.cs name: nothing else declares them, and nothing in them is used.
namespace leash.game.chapters
{
}
namespace leash.game.puzzle.animation
{
}
