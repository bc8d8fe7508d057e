// Namespaces that the using directives of AIWeights.cs, Puzzle.cs, UIGameHUD.cs and zCurrentUser.cs name: nothing else declares them, and nothing in them is used.
namespace leash.core.events
{
}
namespace leash.game.levels
{
}
