// Namespaces that the using directives of Puzzle.cs name: nothing else declares them, and nothing in them is used.
namespace EA
{
}
namespace leash.core.boost
{
}
namespace leash.core.confighandling
{
}
namespace leash.core.generated
{
}
namespace leash.core.resourcemanager
{
}
namespace leash.game.data.PowerupProbability
{
}
namespace leash.game.dialogue
{
}
namespace leash.game.scene
{
}
namespace leash.game.tutorial
{
}
