// Stand-in for the Janus ribbon library (Janus.Windows.Ribbon), which is not served. 173 only imports
// its namespace and uses none of its types: the namespace alone is declared here.
namespace Janus.Windows.Ribbon
{
    internal static class NamespaceMarker { }
}
