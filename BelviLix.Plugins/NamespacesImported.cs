// The application library imports these namespaces of this library without using a type from
// them yet; a namespace exists for other assemblies only through a type, so each holds one
// marker type.
namespace BelviLix.Plugins.Exceptions
{
    internal static class NamespaceMarker
    {
    }
}

namespace BelviLix.Plugins.DataAccess.ModelStatistics
{
    internal static class NamespaceMarker
    {
    }
}

namespace BelviLix.Plugins.Models.Comfort
{
    internal static class NamespaceMarker
    {
    }
}
