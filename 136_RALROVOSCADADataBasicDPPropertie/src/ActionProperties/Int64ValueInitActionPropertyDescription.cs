using System;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    /// <summary>
    /// Beschreibung welche DP-Analog (SINT, DINT, LINT) Inits beschreibt
    /// </summary>
    public class Int64ValueInitActionPropertyDescription : DPPropertyDescription
    {

        /// <summary>
        /// Erzeugt eine neue Instanz von <see cref="Int64ValueInitActionPropertyDescription"/>.
        /// </summary>
        public Int64ValueInitActionPropertyDescription()
            : base("Int64 init")
        {
        }

        #region Overrides of DPPropertyDescription

        /// <summary>
        /// Gibt zurück, ob die beschriebenen Eigenschaft eine reguläre Funktionseigenschaft (true) oder eine
        /// Bedienungseigenschaft (false) ist.
        /// </summary>
        public override bool IsActionProperty
        {
            // Always true, so this is classified as an action property.
            get
            {
                // Constant classification.
                return true;
            }
        }

        /// <summary>
        /// Erzeugt eine neue Instanz der Property. Die Creation-Parameter sind wie im Konstruktor dieser
        /// Prperty besschrieben.
        /// </summary>
        /// <param name="creationParameters">Explizite Erzeugungsparameter (ausschließlich eines vonnöten: das Datenpunkt-Hostobjekt
        /// dieser Eigenschaft).</param>
        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // Index 0 must be the name string and index 1 the DataPoint. The two-argument
            // constructor leaves target, interactivity and default value to the base class.
            return new Int64ValueInitActionProperty((string)creationParameters[0], (DataPoint)creationParameters[1]);
        }

        #endregion
    }
}
