/*
 * Shared base of the increment, decrement, mask and set-value actions; it stores the segment and
 * the numeric type resolved from the segment's type for the subclasses to dispatch on. A null
 * segment throws ArgumentNullException. A null out value from TryResolveNumericType, whatever its
 * bool result, throws NotSupportedException.
 */
using RALROVO.SharkPLC.ImageParser.TypeModel;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Actions
{
    public abstract class NumericTypeActionBase : IVariableAction
    {
        protected readonly ICommunicationValueSegment m_Segment;
        protected readonly INumericType               m_BaseType;


        public abstract bool CanExecute();

        public abstract void Execute();


        protected NumericTypeActionBase(ICommunicationValueSegment segment)
        {
            m_Segment = segment ?? throw new System.ArgumentNullException(nameof(segment));

            m_Segment.Type.TryResolveNumericType(out var numeric_type);
            m_BaseType = numeric_type ?? throw new System.NotSupportedException($"`{segment.Type.NameIdentifier}` is not a numeric type nor is derived from one.");
        }
    }
}
