// Namespaces that the using directives of UIPowerup.cs name: nothing else declares them, and nothing in them is used.
namespace Leash.FTUE
{
}
