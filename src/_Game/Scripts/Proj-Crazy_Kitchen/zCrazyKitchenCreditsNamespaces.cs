// Namespaces that the using directives of zApplication.cs and zCrazyKitchenCredits.cs name: nothing else declares them, and nothing in them is used.
namespace leash.core.pooling
{
}
namespace leash.core.sound
{
}
namespace leash.game.store
{
}
