// Namespaces that the using directives of UICreditConfirmation.cs and zApplication.cs name: nothing else declares them, and nothing in them is used.
namespace leash.core.funnel
{
}
namespace leash.core.misc.Uri
{
}
namespace leash.core.misc.Versioning
{
}
namespace leash.core.service.social
{
}
namespace leash.game.profile
{
}
namespace leash.game.scenes
{
}
