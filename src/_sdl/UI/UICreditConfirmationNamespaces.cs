// Namespaces that the using directives of UICreditConfirmation.cs name: nothing else declares them, and nothing in them is used.
namespace leash.core.powerups
{
}
namespace leash.core.runtimedata
{
}
