// Namespaces that the using directives of PickupBall.cs name: nothing else declares them, and nothing in them is used.
namespace collectibles.tomcat
{
}
