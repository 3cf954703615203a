/*
 * Declares the single EnOcean setting kept per device, a uint sensor ID that defaults to zero and
 * carries the same three flags as the data point settings, and binds the class to the EnOcean
 * protocol through DefiningProtocol.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Enocean;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class EnoceanDeviceParameters : DeviceParameters
    {
        [ItemDefinition, Definition(typeof(EnoceanDeviceParameters))]
        public static readonly PropertyDefinitionBase<uint> IdNumberProperty = PropertyDefinitions.DefineSimple<uint>("DataPoint.Enocean.IdNumber", 
            default(uint), null, PropertyFlags.NeverDefault | PropertyFlags.UsedAtRuntime | PropertyFlags.Mandatory);


        public override Protocol DefiningProtocol
            => EnoceanProtocol.Key;
    }
}
