/*
 * Writes a fixed value to a segment. The constructor converts the given decimal, or a state
 * mapping's Value, once into a Value typed by the resolved numeric base type at the segment's
 * offset. CanExecute always returns true, and Execute assigns that same Value object to
 * ValueToWrite on every call.
 */
using RALROVO.Core.Utility;

using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;

using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Actions
{

    public sealed class SetValueAction : NumericTypeActionBase
    {
        private readonly Value                                   m_Value;


        public SetValueAction(ICommunicationValueSegment segment, IStateMapping mapping)
            : this(segment, mapping.Value)
        {
        }

        public SetValueAction(ICommunicationValueSegment segment, decimal value)
            : base(segment)
        {
            var converter = new StateMappingValueConverter(m_BaseType, segment.Offset, value);
            // The converter is dispatched on the numeric type, so Dispatch runs with its CLR type
            // and SaturatingCast turns the decimal into that type.
            m_Value = m_BaseType.DispatchTo<StateMappingValueConverter, Value>(ref converter);
        }

        public override bool CanExecute()
        {
            return true;
        }

        public override void Execute()
        {
            m_Segment.ValueToWrite = m_Value;
        }

        /// <summary>
        /// Readonly struct that carries the inputs into the generic dispatch; it holds no results.
        /// </summary>
        private readonly struct StateMappingValueConverter : IPrimitiveTypeDispatcher<Value>
        {
            private readonly decimal Mapping;
            private readonly int Offset;
            private readonly ITypeDefinition Type;

            public StateMappingValueConverter(ITypeDefinition type, int offset, decimal value)
            {
                this.Type = type;
                this.Offset = offset;
                this.Mapping = value;
            }

            public Value Dispatch<TClrType>(IPrimitiveType<TClrType> type) where TClrType : unmanaged
            {
                var value = Mapping.SaturatingCast<TClrType>();

                return Value.Create(null, Type, value, Offset);
            }
        }
    }
}
