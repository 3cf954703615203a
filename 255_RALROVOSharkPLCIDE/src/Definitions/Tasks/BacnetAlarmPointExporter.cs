/*
 * Exports a variable of the alarm point library type as a BACnet multistate value object.
 * ExportVariableModel takes the data point variables that BacnetCoreExporter builds for its
 * $state$ member and appends that exporter's alarm variables. Other object types, other parameter
 * types and an unresolved $state$ all yield null.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class BacnetAlarmPointExporter : IServerVariableExporter
    {
        #region IServerVariableExporter Members

        /// <inheritdoc />
        public Protocol DefiningProtocol
        {
            get { return BacnetServerProtocol.Key; }
        }

        /// <inheritdoc />
        public bool Match(Compiler.STLib.LibraryElement variableType)
        {
            // Only the single alarm point type identifier matches.
            return AlarmHelpers.AlarmPointIdentifier.Equals(variableType.FullNameIdentifier);
        }

        /// <inheritdoc />
        public IEnumerable<ServerVariableBase> ExportVariableModel(VariableModel varModel, object parameters)
        {
            var bacnetParameters = parameters as BacnetExporterParams;
            if (bacnetParameters != null)
            {
                var pointRef = varModel.GetRef();
                // The object type sits in the bits above the low 22 instance bits, so shifting
                // right by 22 isolates it; for example (9 << 22) | 5 shifts to 9.
                var objectType = (BacnetDataPointType) (bacnetParameters.ObjectId >> 22);
                if (objectType == BacnetDataPointType.MultistateValue)
                {
                    // The data point is built on the $state$ member, so export goes on only when
                    // that member resolves.
                    var state = VariableModelReference.Create(varModel, ".$state$");
                    if (state.IsResolved)
                    {
                        var fn = new FqNameAndOffset(varModel.VariableFullNameEscaped, bacnetParameters.Offset);
                        var pointVars = BacnetCoreExporter
                            .GetVariablesForDataPoint(bacnetParameters, fn, objectType, varModel, state.Element);
                        // An empty object name and both flags false, where the function block
                        // exporter's event enrollment call passes a name and true for both.
                        var alarmVars = BacnetCoreExporter
                            .GetAlarmVariables(varModel, bacnetParameters.ObjectId, "", bacnetParameters.Instance.NotificationClass,
                                bacnetParameters.Device, bacnetParameters.DeployParams.Image, bacnetParameters, varModel,
                                false, false);
                        var allVars = pointVars.Concat(alarmVars);
                        var result = new List<ServerVariableBase>(7);
                        result.AddRange(allVars);
                        // An empty result is reported as null, the same as the unhandled cases.
                        return result.Count == 0 ? null : result;
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
