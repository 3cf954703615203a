using System.Windows;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
    public partial class ArchiveDialog:ResourceDictionary
    {
    }
}
