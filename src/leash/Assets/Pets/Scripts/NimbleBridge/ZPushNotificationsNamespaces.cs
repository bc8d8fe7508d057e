// Namespaces that the using directives of ZPushNotifications.cs name: nothing else declares them, and nothing in them is used.
namespace Evvano.Common.Util
{
}
