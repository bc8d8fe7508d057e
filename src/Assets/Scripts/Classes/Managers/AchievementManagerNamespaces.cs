// Namespaces that the using directives of AchievementManager.cs name: nothing else declares them, and nothing in them is used.
namespace leash.core.utility
{
}
