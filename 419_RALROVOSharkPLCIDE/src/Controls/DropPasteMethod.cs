using System.Windows;
using RALROVO.Controls.Wpf;
using RALROVO.ApplicationModel;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Controls
{
    /// <summary>
    /// (written from its callers, the solution's and the FBD editor's drop adapters): a drop of what a
    /// <see cref="DragCopyMethod"/> dragged is pasted into the target (<see cref="ICopyPaste.Paste"/>) when it
    /// accepts it.
    /// </summary>
    public class DropPasteMethod : IDrop
    {
        private readonly ICopyPaste m_Target;

        public DropPasteMethod(ICopyPaste target)
        {
            m_Target = target;
        }

        public bool IsDataObjectValid(IDataObject data)
        {
            return data.GetData(DragCopyMethod.DataFormat) is IRalrovoSerializable o && m_Target.CanPaste(o);
        }

        public object GetAdornerContent(IDataObject data)
        {
            return data.GetData(DragCopyMethod.DataFormat);
        }

        public void OnDropFinished(IDataObject data, Point position)
        {
            if (data.GetData(DragCopyMethod.DataFormat) is IRalrovoSerializable o && m_Target.CanPaste(o))
                m_Target.Paste(o);
        }
    }
}
