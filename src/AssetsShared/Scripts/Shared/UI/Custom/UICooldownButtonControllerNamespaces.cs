// Namespaces that the using directives of UICooldownButtonController.cs and UIFacebookIncentivizedPopup.cs name: nothing else declares them, and nothing in them is used.
namespace leash.game.subsystems
{
}
