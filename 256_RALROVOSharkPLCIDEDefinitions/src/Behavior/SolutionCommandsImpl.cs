/*
 * Finalizes the add-data-point command for device items. When the device's defining protocol is
 * the Hauser protocol, every non-null data point returned by the command gets the Real elementary
 * type and a built-in communication value type. Devices of any other protocol are left untouched.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
    /// <summary>
    /// Command definitions.
    /// </summary>
    internal static class SolutionCommandsImpl
    {
        [ItemDefinition]
        [Definition("device")]
        private static IDefinitionChunk m_AddDataPointCommandImplementation = ItemCommandDefinition.CreateFinalizer<Item, object>(SolutionItemCommands.AddDataPoint, (x, par) =>
        {
            // Only Hauser-protocol devices are handled. The || short-circuits, so device
            // parameters are read only for items that are devices.
            if (!x.IsItem("device") || DeviceProperties.DeviceParameters.Get(x).DefiningProtocol != HauserProtocol.Key)
            {
                return;
            }

            // A null result skips the loop, so nothing is changed.
            var dataPoints = AddCommandContract.TryGetResult<Item[]>(CommandContext.Current, x);
            if (dataPoints != null)
            {               
                for (var i = 0; i < dataPoints.Length; i++)
                {
                    var dataPoint = dataPoints[i];
                    // Null entries in the array are skipped, and the loop goes on to the rest.
                    if (dataPoint != null)
                    {
                        LibraryElementReference realTypeRef = LibraryElementReference.Create(Compiler.STLib.ElementaryType.Real);
                        DataPointProperties.TypeProperty.Set(dataPoint, realTypeRef);
                        DataPointProperties.CommValueTypeProperty.Set(dataPoint, IOBinaryParsingBaseParameters.VariableType.BuiltIn);
                    }
                }
            }
        });
    }
}
