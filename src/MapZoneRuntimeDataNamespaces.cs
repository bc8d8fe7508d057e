// Namespaces that the using directives of MapZoneRuntimeData.cs name: nothing else declares them, and nothing in them is used.
namespace com.ea.btn
{
}
