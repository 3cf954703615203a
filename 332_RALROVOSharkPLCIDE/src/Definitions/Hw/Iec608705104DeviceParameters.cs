/*
 * Defines the one device-level setting of an IEC 60870-5-104 server device, its device address,
 * and binds it to the protocol singleton.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Solution;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	public class Iec608705104DeviceParameters :
        SolutionModel.DeviceParameters
    {
	    public override SolutionModel.Protocol DefiningProtocol => Iec608705104ServerProtocol.Key;

	    /// <summary>
	    /// Uses DefineAggregable rather than DefineSimple, with a default address of 1.
	    /// </summary>
	    [ItemDefinition]
	    [Definition(typeof(Iec608705104DeviceParameters))]
	    public static readonly PropertyDefinitionBase<ushort> DeviceAddressProperty =
	        PropertyDefinitions.DefineAggregable<ushort>("ServerDevice.Iec60870.5.104.DeviceAddress", 1);
	}
}
