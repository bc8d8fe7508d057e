// Namespaces that the using directives of UINoMoreLivesPopupNew.cs and UITitleScreen.cs name: nothing else declares them, and nothing in them is used.
namespace leash.core.MVB.events
{
}
namespace leash.game.facebook.messageTypes
{
}
