// Stand-in for the Janus explorer-bar library (Janus.Windows.ExplorerBar), which is not served. 173 only
// imports its namespace and uses none of its types: the namespace alone is declared here.
namespace Janus.Windows.ExplorerBar
{
    internal static class NamespaceMarker { }
}
