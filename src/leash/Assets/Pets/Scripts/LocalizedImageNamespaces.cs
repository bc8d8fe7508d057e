// Namespaces that the using directives of LocalizedImage.cs name: nothing else declares them, and nothing in them is used.
namespace leash.core.all.platform
{
}
