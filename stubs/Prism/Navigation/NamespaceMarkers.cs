// Stand-in for Prism (not served here). Some of the project's files name the namespaces below in a
// using directive but call nothing from them; these internal markers only let those directives compile.
namespace Prism.Common
{
    internal static class NamespaceMarker
    {
    }
}

namespace Prism.Services.Dialogs
{
    internal static class NamespaceMarker
    {
    }
}
