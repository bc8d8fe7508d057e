// Namespaces that the using directives of UIObjectiveBanner.cs name: nothing else declares them, and nothing in them is used.
namespace Tweener
{
}
