// Namespaces that the using directives of IUserManager.cs name: nothing else declares them, and nothing in them is used.
namespace crosspromo
{
}
