using System.Threading.Tasks;
using System.Windows;
using RALROVO.ApplicationModel;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Controls
{
    /// <summary>
    /// (written from its caller, the solution's drag adapter): drags what the view model copies
    /// (<see cref="ICopyPaste.Copy"/>), as a copy, under <see cref="DataFormat"/>.
    /// </summary>
    public class DragCopyMethod : IDrag
    {
        public static readonly string DataFormat = typeof(IRalrovoSerializable).FullName;

        private readonly ICopyPaste m_Source;

        public DragCopyMethod(ICopyPaste source)
        {
            m_Source = source;
        }

        public bool IsDraggable => m_Source.CanCopy();

        public DragDropEffects SupportedEffects => DragDropEffects.Copy;

        public Task<IDataObject> GetDataObject()
        {
            return Task.FromResult<IDataObject>(new DataObject(DataFormat, m_Source.Copy()));
        }

        public void OnDragFinished(DragDropEffects finalEffect)
        {
        }
    }
}
