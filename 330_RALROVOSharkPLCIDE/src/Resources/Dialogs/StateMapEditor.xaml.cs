using System.Windows;
using System.Windows.Controls;

namespace Resources.Dialogs
{
    public partial class StateMapEditor : ResourceDictionary
    {
    }
}
