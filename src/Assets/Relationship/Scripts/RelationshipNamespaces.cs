// Namespaces that the using directives of Relationship.cs name: nothing else declares them, and nothing in them is used.
namespace leash.core.io
{
}
namespace leash.game.evaluation
{
}
