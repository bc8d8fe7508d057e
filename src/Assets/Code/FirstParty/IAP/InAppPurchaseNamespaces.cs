// Namespaces that the using directives of InAppPurchase.cs name: nothing else declares them, and nothing in them is used.
namespace com.ea.iap
{
}

namespace leash.core.user
{
}
