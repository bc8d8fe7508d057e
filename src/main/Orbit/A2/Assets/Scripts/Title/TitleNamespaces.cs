// Namespaces that the using directives of Title.cs name: nothing else declares them, and nothing in them is used.
namespace leash.game.logic.zcommand
{
}
