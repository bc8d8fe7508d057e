// Namespaces that the using directives of zUserManager.cs name: nothing else declares them, and nothing in them is used.
namespace Plugins.DebugMenu
{
}
