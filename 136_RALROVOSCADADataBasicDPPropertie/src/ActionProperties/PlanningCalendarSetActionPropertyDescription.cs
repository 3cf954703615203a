using System;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    /// <summary>
    /// Description class of Calendar Set Action Property
    /// </summary>
    public class PlanningCalendarSetActionPropertyDescription : DPPropertyDescription
    {

        /// <summary>
        /// Erzeugt eine neue Instanz von <see cref="PlanningCalendarSetActionPropertyDescription"/>.
        /// </summary>
        public PlanningCalendarSetActionPropertyDescription()
            : base("Calendar set")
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
            // Index 0 must be the name and index 1 the DataPoint. The definition name defaults to
            // "PlanningCalendar".
            return new PlanningCalendarSetActionProperty((string)creationParameters[0], (DataPoint)creationParameters[1]);
        }

        #endregion
    }
}
