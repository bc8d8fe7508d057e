// Namespaces that the using directives of GameStartup.cs name: nothing else declares them, and nothing in them is used.
namespace leash.core.networkFileCaching
{
}
