// Namespaces that the using directives of Puzzle.cs name: nothing else declares them, and nothing in them is used.
namespace leash.game.layout.common
{
}
namespace leash.game.overlay
{
}
namespace leash.platform.schema.payload
{
}
