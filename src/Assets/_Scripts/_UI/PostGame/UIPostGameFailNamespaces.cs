// Namespaces that the using directives of UIPostGameFail.cs name: nothing else declares them, and nothing in them is used.
namespace core.dialog
{
}
