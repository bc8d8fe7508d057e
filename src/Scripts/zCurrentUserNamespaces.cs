// Namespaces that the using directives of zCurrentUser.cs name: nothing else declares them, and nothing in them is used.
namespace com.ea.pets.model.Extensions
{
}
namespace leash.core.cards
{
}
namespace leash.core.zLocalization
{
}
namespace leash.social
{
}
namespace leash.socialservices
{
}
