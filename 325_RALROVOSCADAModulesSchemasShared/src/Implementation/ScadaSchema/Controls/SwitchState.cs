using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Modules.Schemas.Shared.Occurrences;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    /// <summary>
    /// A state pairs a numeric id with the control shown while the switch is in that state; it is
    /// stored as a child element of the switch's state list.
    /// </summary>
    [SerializationGuid("C4534AEB-11A2-4DB9-8A33-475050A2C310")]
    public class SwitchState : IRalrovoSerializable
    {
        #region ctors

        /// <summary> 
        ///     Initializes a new instance of the <see cref="SwitchState"/> class.</summary>
        public SwitchState()
        { }

        /// <summary> 
        ///     Initializes a new instance of the <see cref="SwitchState"/> class.</summary>
        public SwitchState(int id)
        {
            Id = id;
        }

        #endregion

        /// <summary> Gets the actual Id of the switchstate</summary> 
        public int Id { get; private set; }

        /// <summary> Gets or sets the Control. </summary> 
        public Control Control { get; set; }
        
        #region Serialization

        public string DefaultName
        {
            get { return "state"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // A missing id attribute reads as 0, so a state saved without an id collides with a
            // real state whose id is 0.
            Id = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "id", 0);
            Control = reader.ReadAbstractObject("http://dev.jalmedor.eu/scada/schemas", "control") as Control;
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "id", Id);
            // A state with no control writes only its id; on reading, the control comes back as
            // null, and every walker in Switch skips it.
            if (Control != null)
                writer.WriteAbstractObject("http://dev.jalmedor.eu/scada/schemas", "control", Control);
        }

        #endregion
    }
}
