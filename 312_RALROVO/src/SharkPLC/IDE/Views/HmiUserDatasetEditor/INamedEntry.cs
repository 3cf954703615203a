/*
 * Named entry contract with change notification and a name-editability flag.
 */
using System.ComponentModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
{
    public interface INamedEntry : INotifyPropertyChanged
    {
        string Name { get; set; }
        bool IsNameEditable { get; }
    }
}
