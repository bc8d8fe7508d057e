// Namespaces that the using directives of TestSetup.cs and Title.cs name: nothing else declares them, and nothing in them is used.
namespace leash.game.logic.facebook
{
}
