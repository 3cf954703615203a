/*
 * Adds a typed array of state definitions to the Tpg action. It is persisted after the base
 * attributes as a stateDefinitions list whose entries use the subclass's ElementKeyName as their
 * element name.
 */
using RALROVO.Core.Persistence.Serialization;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public abstract class TpgSetValueActionBase<TState>
        : TpgSetValueActionBase
        where TState : TpgStateDefinitionBase
    {
        public const string XML_ELEMENT_stateDefinitions = "stateDefinitions";



        public TState[] StateDefinitions { get; set; }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteListOfObjects<TState>(
                HmiNamespace.NAMESPACE,
                TpgSetValueActionBase<TState>.XML_ELEMENT_stateDefinitions,
                ElementKeyName,
                StateDefinitions);
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            var stateDefs = reader.ReadListOfObjects<TState>(
                HmiNamespace.NAMESPACE,
                TpgSetValueActionBase<TState>.XML_ELEMENT_stateDefinitions,
                ElementKeyName);

            // A missing list leaves StateDefinitions untouched, so constructor-seeded defaults
            // survive a read. Any non-null result, even an empty one, replaces the current array.
            if (stateDefs != null)
            {
                this.StateDefinitions = stateDefs.ToArray();
            }
        }
    }
}
