/*
 * Describes the "Byte array variable" property kind and creates ByteArrayValueProperty instances
 * for it.
 */
using System.Windows;

using RALROVO.Core;
using RALROVO.Core.Persistence;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties {
    public class ByteArrayValuePropertyDescription : DPPropertyDescription {
        public ByteArrayValuePropertyDescription() : base("Byte array variable") { }

        public override bool IsActionProperty {
            get { return false; }
        }

        /// <summary>
        /// creationParameters[0] must be the name string and [1] the parent DataPoint; the unit is
        /// always empty.
        /// </summary>
        public override DPProperty CreateInstance(params object[] creationParameters) {
            return new ByteArrayValueProperty((string)creationParameters[0], string.Empty, (DataPoint)creationParameters[1]);
        }
    }
}
