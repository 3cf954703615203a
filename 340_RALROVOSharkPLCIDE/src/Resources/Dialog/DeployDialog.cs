using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RALROVO.SharkPLC.IDE.Resources.Dialog
{
    public partial class DeployDialog
    {
    }
}
