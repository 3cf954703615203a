/*
 * Exports instances of a fixed set of scheduler function block types as BACnet server variables.
 * Match checks a type against m_TpgIdentifiers. ExportVariableModel then resolves the block's
 * $out$ member and lets TryGetTpgType pick the BACnet tag and value type from its elementary type.
 * It maps $out$, $tpgvalue$, the optional $exceptions$ and $defaultvalue$ to VM-backed variables
 * at their offsets in the compiled image, then adds three constant byte payloads. When an alarm
 * point is configured, it also adds the alarm variables of a new event enrollment object. Along
 * the way it writes the object name into the image metadata at the $out$ offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Bacnet;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public partial class BacnetCoreFBExporter : IServerVariableExporter
    {
        /// <summary>
        /// Scheduler library types this exporter accepts, across several library versions; Match
        /// tests them with Equals, so a type is handled only when its full name matches one entry.
        /// </summary>
        public static readonly IEnumerable<Compiler.Utilities.IIdentifier> m_TpgIdentifiers = new[] { 
            Compiler.Utilities.CanonicalCompoundIdentifier.Create(new[] { "lib", "hvac", "v1_0", "t17_boolean_scheduler_base" }, false),
            Compiler.Utilities.CanonicalCompoundIdentifier.Create(new[] { "lib", "hvac", "v1_0", "t17_boolean_scheduler" }, false),
            Compiler.Utilities.CanonicalCompoundIdentifier.Create(new[] { "lib", "hvac", "v1_0", "t18_real_scheduler_base" }, false),
            Compiler.Utilities.CanonicalCompoundIdentifier.Create(new[] { "lib", "hvac", "v1_0", "t18_real_scheduler" }, false),
            Compiler.Utilities.CanonicalCompoundIdentifier.Create(new[] { "lib", "hvac", "v1_1", "t19_int_scheduler_base" }, false),
            Compiler.Utilities.CanonicalCompoundIdentifier.Create(new[] { "lib", "hvac", "v1_0", "t19_int_scheduler" }, false),
            Compiler.Utilities.CanonicalCompoundIdentifier.Create(new[] { "lib", "hvac", "v1_2", "t19_int_scheduler_base" }, false),
            Compiler.Utilities.CanonicalCompoundIdentifier.Create(new[] { "lib", "hvac", "v1_2", "t19_int_scheduler" }, false),
            Compiler.Utilities.CanonicalCompoundIdentifier.Create(new[] { "lib", "hvac", "v1_3", "t19_int_scheduler" }, false) };

        #region IServerVariableExporter Members

        public Protocol DefiningProtocol
        {
            get { return BacnetServerProtocol.Key; }
        }

        public bool Match(LibraryElement variableType)
        {
            // Returns false instead of throwing when the type or its full name identifier is null.
            return variableType?.FullNameIdentifier != null && m_TpgIdentifiers.Any(identifier => identifier.Equals(variableType.FullNameIdentifier));
        }

        /// <summary>
        /// Returns null when parameters is not a BacnetExporterParams, when $out$ does not resolve,
        /// or when TryGetTpgType rejects its elementary type; otherwise the returned list always
        /// holds at least the four member and three constant variables.
        /// </summary>
        public IEnumerable<ServerVariableBase> ExportVariableModel(VariableModel varModel, object parameters)
        {
            BacnetExporterParams BacnetParameters = parameters as BacnetExporterParams;
            if (BacnetParameters != null)
            {
                SharkExecutableImage vx = BacnetParameters.DeployParams.Image;
                // Member offsets and lengths are looked up in the parsed VM image section of the
                // deploy image.
                var compilerImageForVariables = BacnetParameters.DeployParams.Image.VmImageSection.ParsedImage;

                VariableModelReference outVariableReference = VariableModelReference.Create(varModel, ".$out$");
                BacnetTag presentValueTag;
                StTargetType presentValueType;

                // The && short-circuits, so the element type is read only after $out$ resolves;
                // presentValueTag and presentValueType from this call are then used for every
                // member variable built below.
                if (outVariableReference.IsResolved &&
                    TryGetTpgType(outVariableReference.Element.Type.TryToGetElementaryType(false), out presentValueTag, out presentValueType))
                {
                    VariableModelReference tpgValueReference = VariableModelReference.Create(varModel, ".$tpgvalue$");
                    VariableModelReference exceptionsReference = VariableModelReference.Create(varModel, ".$exceptions$");
                    VariableModelReference tpgDefaultValueReference = VariableModelReference.Create(varModel, ".$defaultvalue$");

                    bool merkerfestbereich;
                    uint size, offset;
                    var varList = new List<ServerVariableBase>();

                    // offset and size are shared by every member lookup and overwritten by each
                    // GetOffsetAndLength call, so each variable has to be built right after its
                    // own lookup.
                    outVariableReference.Element.GetOffsetAndLength(compilerImageForVariables, out merkerfestbereich, out offset, out size);
                    // The $out$ member is exposed with the size the image reports for it.
                    var serverVariable = new ServerVariableVM(vx, new FqNameAndOffset(varModel.VariableFullNameEscaped, offset), size,
                        outVariableReference.Element.Type.FullNameIdentifier.EscapedValue)
                    {
                        Address = new BacnetServerVariableAddress(vx, BacnetParameters.ObjectId, 85, presentValueTag)
                    };
                    varList.Add(serverVariable);
                    // Runs before the next lookup overwrites offset, so the name metadata is keyed
                    // to the $out$ member's offset.
                    WriteOutVariableNameMeta(outVariableReference.Element, offset, BacnetParameters);

                    // $tpgvalue$ and $exceptions$ are exposed with these fixed sizes rather than
                    // the size the image reports.
                    const uint propertyListSize = 55 * 8;
                    tpgValueReference.Element.GetOffsetAndLength(compilerImageForVariables, out merkerfestbereich, out offset, out size);
                    serverVariable = new ServerVariableVM(vx, new FqNameAndOffset(varModel.VariableFullNameEscaped, offset), propertyListSize,
                        tpgValueReference.Element.Type.FullNameIdentifier.EscapedValue)
                    {
                        Address = new BacnetServerVariableAddress(vx, BacnetParameters.ObjectId, 123, presentValueTag),
                        // Transform outgoing and ingoing copy of tpg value
                        Transform = new BacnetWeeklyScheduleTrans(BacnetParameters.DeployParams.Image, presentValueType)
                    };
                    varList.Add(serverVariable);

                    // $exceptions$ is optional: a block type without it still exports, just
                    // without this variable.
                    if (exceptionsReference.IsResolved)
                    {
                        const uint exceptionsListSize = 38 * 8;
                        exceptionsReference.Element.GetOffsetAndLength(compilerImageForVariables, out merkerfestbereich, out offset, out size);
                        serverVariable = new ServerVariableVM(vx, new FqNameAndOffset(varModel.VariableFullNameEscaped, offset), exceptionsListSize,
                            exceptionsReference.Element.Type.FullNameIdentifier.EscapedValue)
                        {
                            Address = new BacnetServerVariableAddress(vx, BacnetParameters.ObjectId, 38, presentValueTag),
                            Transform = new BacnetExceptionScheduleTrans(BacnetParameters.DeployParams.Image, presentValueType) // See comment for tpgValue
                        };
                        varList.Add(serverVariable);
                    }

                    // The default value, like $out$, keeps the size the image reports.
                    tpgDefaultValueReference.Element.GetOffsetAndLength(compilerImageForVariables, out merkerfestbereich, out offset, out size);
                    serverVariable = new ServerVariableVM(vx, new FqNameAndOffset(varModel.VariableFullNameEscaped, offset), size,
                        tpgDefaultValueReference.Element.Type.FullNameIdentifier.EscapedValue)
                    {
                        Address = new BacnetServerVariableAddress(vx, BacnetParameters.ObjectId, 174, presentValueTag)
                    };
                    varList.Add(serverVariable);

                    // These three byte arrays are published as constant server variables bound to
                    // no PLC memory; their payloads, property numbers and tags are the same for
                    // every exported block, and only the object id ties them to this instance.
                    var constInt = new byte[] { 0xa4, 0x00, 0x01, 0x01, 0x01, 0xa4, 0xfe, 0x01, 0x01, 0x02 };
                    var constIntVariable = new ServerVariableConstant(vx, constInt) {
                        Address = new BacnetServerVariableAddress(vx, BacnetParameters.ObjectId, 32, BacnetTag.Null)};
                    varList.Add(constIntVariable);

                    var constReal = new byte[] { 0x21, 0x10 };
                    var constRealVariable = new ServerVariableConstant(vx, constReal) {
                        Address = new BacnetServerVariableAddress(vx, BacnetParameters.ObjectId, 88, BacnetTag.Enumerated) };
                    varList.Add(constRealVariable);

                    var constBool = new byte[] { 0x91, 0x00 };
                    var constBoolVariable = new ServerVariableConstant(BacnetParameters.DeployParams.Image, constBool) {
                        Address = new BacnetServerVariableAddress(BacnetParameters.DeployParams.Image, BacnetParameters.ObjectId, 103, BacnetTag.Null) };
                    varList.Add(constBoolVariable);

                    // An alarm point assigned to the block through the property grid rule adds an
                    // event enrollment object; without one the list ends with the constants.
                    var alarmPointRef = PropertyGridRulesBacnetProperties.AlarmPointTemp.Get(varModel);
                    var alarmPoint = alarmPointRef?.Element;
                    if (alarmPoint != null)
                    {
                        // Each configured alarm takes its own instance number from the parameters.
                        uint instanceId = BacnetParameters.GetNextEventEnrollmentId();
                        // The object type goes in the bits above the 22-bit instance field;
                        // instance 5 gives (9 << 22) | 5 = 37748741.
                        uint objectId = (9u << 22) | instanceId; // EVENT_ENROLLMENT (9)
                        // With ObjectName "AHU1" the enrollment object is named Event_AHU1.
                        string objName = RALROVO.Core.Gettext.SH.Format("Event_{0}", BacnetParameters.ObjectName);
                        // Both flags are true here, where the alarm point exporter passes false
                        // for both.
                        varList.AddRange(BacnetCoreExporter.GetAlarmVariables(alarmPoint, objectId, objName,
                            BacnetParameters.Instance.NotificationClass, BacnetParameters.Device, BacnetParameters.DeployParams.Image, 
                            BacnetParameters, varModel, /*forEventEnrollment*/ true, /*appendAlarmTransitionInStorageString*/true));
                    }
                    return varList;

                }
            }

            return null;
        }

        /// <summary>
        /// Records the BACnet object name in the metadata node for the given comm uid and offset;
        /// the image metadata has to be a MetadataSectionV2, since the as cast yields null
        /// otherwise and the member access then throws.
        /// </summary>
        void WriteOutVariableNameMeta(VariableModel outVariable, uint offset, BacnetExporterParams bacnetParameters)
        {
            var imageMeta = (bacnetParameters.DeployParams.Image.Metadata as MetadataSectionV2).MetadataDocument;
            var outVarMetaXmlNode = imageMeta.GetCreateVariableOffsetNode(bacnetParameters.CommUid, offset);
            // A missing node aborts the whole export with an exception rather than skipping the
            // name.
            if(outVarMetaXmlNode == null)
            {
                throw new Exception();
            }
            SetupImage.BacnetServerDeploy.WriteBacnetNameMetadata(imageMeta, outVarMetaXmlNode, bacnetParameters.ObjectName);
        }

        #endregion
    }
}
