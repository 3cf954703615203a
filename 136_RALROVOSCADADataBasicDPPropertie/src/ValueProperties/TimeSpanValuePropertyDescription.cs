/*
 * Describes the TimeSpan variable property type to the plugin and creates TimeSpanValueProperty
 * instances.
 */
using System;

using RALROVO.Core.Persistence.Serialization;

using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;




namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    public class TimeSpanValuePropertyDescription : DPPropertyDescription
    {
        public TimeSpanValuePropertyDescription() : base("TimeSpan variable")
        {

        }

        public override bool IsActionProperty
        {
            get { return false; }
        }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // Expects the name at index 0 and the DataPoint at index 1; the second constructor
            // argument is always an empty string.
            return new TimeSpanValueProperty((string)creationParameters[0], string.Empty, (DataPoint)creationParameters[1]);
        }
    }
}
