/*
 * Declares the device-level simple parser settings: KeysCount, a uint that defaults to 0, and
 * KeyValue, a string with no explicit default. Both are registered against this class and linked
 * to SimpleParserProtocol.Key.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SimpleParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class SimpleParserDeviceParameters : DeviceParameters
  {
    public override Protocol DefiningProtocol => SimpleParserProtocol.Key;

    #region Properties

    [ItemDefinition]
    [Definition(typeof(SimpleParserDeviceParameters))]
    public static readonly PropertyDefinitionBase<uint> KeysCountProperty =
      PropertyDefinitions.DefineSimple("Device.SimpleParser.KeysCount", (uint)0);

    [ItemDefinition]
    [Definition(typeof(SimpleParserDeviceParameters))]
    public static readonly PropertyDefinitionBase<string> KeyValueProperty =
      PropertyDefinitions.DefineSimple<string>("Device.SimpleParser.KeyValue");
    #endregion
  }

}
