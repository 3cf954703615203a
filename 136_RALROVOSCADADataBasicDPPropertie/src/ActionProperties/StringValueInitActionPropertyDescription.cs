using System;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    /// <summary>
    /// Beschreibung welche DP-Strings Inits beschreibt
    /// </summary>
    public class StringValueInitActionPropertyDescription : DPPropertyDescription
    {

        /// <summary>
        /// Erzeugt eine neue Instanz von <see cref="StringValueInitActionPropertyDescription"/>.
        /// </summary>
        public StringValueInitActionPropertyDescription()
            : base("String init")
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
            // Index 0 must be the name and index 1 the DataPoint. All other settings come from the
            // base class.
            return new StringValueInitActionProperty((string)creationParameters[0], (DataPoint)creationParameters[1]);
        }

        #endregion
    }
}
