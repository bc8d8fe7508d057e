// Namespaces that the using directives of zLocalNotification.cs name: nothing else declares them, and nothing in them is used.
namespace leash.core.utils
{
}
