using System.Windows;
using System.Windows.Controls;

namespace Resources.Dialogs
{
    public partial class MetadataEditor : ResourceDictionary
    {
    }
}
