/*
 * Describes the "Interval settings" property kind and creates
 * PlanningCalendarStatSettingsValueProperty instances for it.
 */
using System.Windows;

using RALROVO.Core;
using RALROVO.Core.Persistence;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties {

    public class PlanningCalendatStatSettingsValuePropertyDescription : DPPropertyDescription {

        public PlanningCalendatStatSettingsValuePropertyDescription() : base("Interval settings") { }

        public override bool IsActionProperty {
            get { return false; }
        }

        /// <summary>
        /// creationParameters[0] must be the name string and [1] the parent DataPoint; the new
        /// property starts with a default settings value.
        /// </summary>
        public override DPProperty CreateInstance(params object[] creationParameters) {
            return new PlanningCalendarStatSettingsValueProperty((string)creationParameters[0], (DataPoint)creationParameters[1]);
        }
    }
}
