// Namespaces that the using directives of GAEHelper.cs and GAEServiceSubsystem.cs name: nothing else declares them, and nothing in them is used.
namespace com.ea.gsdk.core
{
}
