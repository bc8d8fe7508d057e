// Namespaces that the using directives of IAPManager.cs name: nothing else declares them, and nothing in them is used.
namespace leash.persistence
{
}
