/*
 * A table control with no state of its own. It sets its element name and declares a new TypeId
 * computed from the runtime type's GUID. Because the TypeId is declared with new, access through a
 * Control reference reaches the base member instead.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Modules.Schemas.Shared.Occurrences;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    /// <summary>
    /// Represents a table
    /// </summary>
    [SerializationGuid("d22f2f34-bb3f-446c-8303-37426741aa69")]
    public class Table : Control
    {
        #region ctor
        
        /// <summary> Default ctor </summary>
        public Table()
        {
           
        }
        #endregion

        public override string DefaultName
        {
            get { return "table"; }
        }

        public new Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }
    }
}
