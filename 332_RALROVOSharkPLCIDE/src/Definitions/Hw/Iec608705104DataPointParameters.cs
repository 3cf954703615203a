/*
 * Declares the settings an IEC 60870-5-104 server keeps for one data point. These are its ASDU
 * type, group, spontaneous flag, object address, reporting threshold and default interval, plus
 * references to the PLC variables that carry the point's value, communication error, timestamp and
 * flags. Each setting is a static property definition registered against this class through the
 * two attributes. DefiningProtocol ties the whole set to the protocol singleton
 * Iec608705104ServerProtocol.Key.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Solution;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	public class Iec608705104DataPointParameters :
        SolutionModel.DataPointParameters
    {
	    /// <summary>
	    /// Returns the shared singleton rather than a new instance, so this parameter set is linked
	    /// to the same protocol object that the IEC 104 device menu predicate compares channels
	    /// against.
	    /// </summary>
	    public override SolutionModel.Protocol DefiningProtocol => Iec608705104ServerProtocol.Key;

	    /// <summary>
	    /// Starts at default(Iec104ASDUType), the zero value of that enum.
	    /// </summary>
	    [ItemDefinition]
	    [Definition(typeof(Iec608705104DataPointParameters))]
	    public static readonly PropertyDefinitionBase<Iec104ASDUType> TypeProperty =
	        PropertyDefinitions.DefineSimple("DataPoint.Iec60870.5.104.Server.Type", default(Iec104ASDUType));

	    /// <summary>
	    /// Typed as Iec104ASDUReason and starts at the zero value of that enum.
	    /// </summary>
	    [ItemDefinition]
	    [Definition(typeof(Iec608705104DataPointParameters))]
	    public static readonly PropertyDefinitionBase<Iec104ASDUReason> GroupProperty =
	        PropertyDefinitions.DefineSimple("DataPoint.Iec60870.5.104.Server.Group", default(Iec104ASDUReason));

	    [ItemDefinition]
	    [Definition(typeof(Iec608705104DataPointParameters))]
	    public static readonly PropertyDefinitionBase<bool> SpontaneousProperty =
	        PropertyDefinitions.DefineSimple("DataPoint.Iec60870.5.104.Server.Spontaneous", false);

	    /// <summary>
	    /// The object address is an unsigned 32-bit value, starting at 0u.
	    /// </summary>
	    [ItemDefinition]
	    [Definition(typeof(Iec608705104DataPointParameters))]
	    public static readonly PropertyDefinitionBase<uint> AddressProperty =
	        PropertyDefinitions.DefineSimple("DataPoint.Iec60870.5.104.Server.Address", 0u);

	    /// <summary>
	    /// The four variable references from here on are defined without an explicit default,
	    /// unlike the scalar settings above.
	    /// </summary>
	    [ItemDefinition]
	    [Definition(typeof(Iec608705104DataPointParameters))]
	    public static readonly PropertyDefinitionBase<VariableModelReference> MappedVariableProperty =
	        PropertyDefinitions.DefineSimple<VariableModelReference>("DataPoint.Iec60870.5.104.Server.MappedVariable");

	    [ItemDefinition]
	    [Definition(typeof(Iec608705104DataPointParameters))]
	    public static readonly PropertyDefinitionBase<VariableModelReference> CommErrorVariableProperty =
	        PropertyDefinitions.DefineSimple<VariableModelReference>("DataPoint.Iec60870.5.104.Server.CommErrorVariable");

	    [ItemDefinition]
	    [Definition(typeof(Iec608705104DataPointParameters))]
	    public static readonly PropertyDefinitionBase<VariableModelReference> TimestampVariableProperty =
	        PropertyDefinitions.DefineSimple<VariableModelReference>("DataPoint.Iec60870.5.104.Server.TimestampVariable");

	    [ItemDefinition]
	    [Definition(typeof(Iec608705104DataPointParameters))]
	    public static readonly PropertyDefinitionBase<VariableModelReference> FlagsVariableProperty =
	        PropertyDefinitions.DefineSimple<VariableModelReference>("DataPoint.Iec60870.5.104.Server.FlagsVariable");

	    /// <summary>
	    /// Unlike the other scalar settings, no default value is passed to DefineSimple here.
	    /// </summary>
	    [ItemDefinition]
	    [Definition(typeof(Iec608705104DataPointParameters))]
	    public static readonly PropertyDefinitionBase<float> ThresholdProperty =
	        PropertyDefinitions.DefineSimple<float>("DataPoint.Iec60870.5.104.Server.Threshold");

	    [ItemDefinition]
	    [Definition(typeof(Iec608705104DataPointParameters))]
	    public static readonly PropertyDefinitionBase<Iec104IntervalType> DefaultIntervalProperty =
	        PropertyDefinitions.DefineSimple("DataPoint.Iec60870.5.104.Server.DefaultInterval", default(Iec104IntervalType));
	}
}
