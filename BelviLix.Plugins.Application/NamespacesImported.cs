// The application files import this namespace of this library without using a type from it; a
// namespace exists only through a type, so it holds one marker type.
namespace BelviLix.Plugins.Application.Exceptions
{
    internal static class NamespaceMarker
    {
    }
}
