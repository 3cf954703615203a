/*
 * Describes the "Tpg variable" property kind and creates BasicTpgValueProperty instances for it.
 */
using System.Windows;

using RALROVO.Core;
using RALROVO.Core.Persistence;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties {
    public class BasicTpgValuePropertyDescription : DPPropertyDescription {
        public BasicTpgValuePropertyDescription() : base("Tpg variable") { }

        public override bool IsActionProperty {
            get { return false; }
        }

        /// <summary>
        /// creationParameters[0] must be the name string and [1] the parent DataPoint; the unit is
        /// always empty.
        /// </summary>
        public override DPProperty CreateInstance(params object[] creationParameters) {
            return new BasicTpgValueProperty((string)creationParameters[0], string.Empty, (DataPoint)creationParameters[1]);
        }
    }
}
