/*
 * Turns PLC variables mapped to Modbus server data points into server variable descriptions for
 * the executable image, with one exporter for elementary-type variables and one for structures and
 * arrays. Both report the Modbus server protocol key and use Match to say which variable types
 * they take. Each export converts the data point's byte length into a count of 16-bit registers,
 * builds a ServerVariableVM with a ModbusVariableAddress, then checks the register kind and any
 * simple transform against the variable's type. Problems are not thrown: they are emitted through
 * DeployTask.EmitError against the configuration, device and data point items and flagged by
 * setting ContainsError on the shared deploy parameters, so a caller must read that flag after
 * exporting. The structure exporter also walks the compiled type sections to compute packed sizes
 * and report unsupported, unaligned or odd-sized layouts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Handles variables whose type resolves to an elementary type and produces one server variable
    /// per call.
    /// </summary>
    internal class ModbusCoreExporter : IServerVariableExporter
    {
        public Protocol DefiningProtocol => ModbusServerProtocol.Key;

        /// <summary>
        /// Accepts a type only when TryToGetElementaryType(true) resolves it to an elementary type.
        /// </summary>
        public bool Match(LibraryElement variableType)
        {
            return variableType.TryToGetElementaryType(true) != null;
        }

        /// <summary>
        /// Builds one server variable placed at StartingRegister with the data point's byte offset
        /// and length, then checks register kind and transform choice, reporting problems through
        /// DeployTask rather than throwing.
        /// </summary>
        public IEnumerable<ServerVariableBase> ExportVariableModel(VariableModel varModel, Object parameters)
        {
            // Parameters arrive untyped and are expected to be ModbusExporterParams carrying the
            // image, data point, register kind, starting register, offset and length.
            var modbusParameters = parameters as ModbusExporterParams;
            // Rounds the byte length up to whole 16-bit registers: Length 4 gives 3/2+1 = 2,
            // Length 3 gives 2, Length 1 gives 1, and Length 0 also gives 1 because -1/2 truncates
            // to 0.
            var length = (ushort)((modbusParameters.Length - 1) / 2 + 1);
            var variable = new ServerVariableVM(modbusParameters.DeployParams.Image, new FqNameAndOffset(varModel.VariableFullNameEscaped, modbusParameters.Offset), modbusParameters.Length, varModel.Type.FullNameIdentifier.EscapedValue);
            var address = new ModbusVariableAddress(modbusParameters.DeployParams.Image, modbusParameters.VarType, (ushort)modbusParameters.StartingRegister, length);
            variable.Address = address;

            // The VM type id is resolved here so the transform check below can tell whether the
            // variable is elementary; enumerated types get the ENUM id directly instead of going
            // through the lookup.
            try
            {
                var type = varModel.Type as EnumeratedType;
                if (type != null)
                {
                    variable.BuiltinType = BuiltInTypeVmUids.ENUM;
                }
                else
                {
                    variable.BuiltinType = VmHelpers.GetBuiltInTypeUid(LibraryElementReference.Create(varModel.Type));
                }
            }
            catch (ArgumentException)
            {

            }

            // Configuration and device are the data point's grandparent and parent items; here
            // they only serve as context attached to emitted errors.
            var configuration = modbusParameters.Datapoint.Parent.Parent as Item;
            var device = modbusParameters.Datapoint.Parent as Item;

            // Holding and input registers carry numeric values and may use a transform; every
            // other register kind is treated as a bit mapping that needs a bool.
            if ((modbusParameters.VarType == ModbusVariableType.HoldingRegister) ||
                (modbusParameters.VarType == ModbusVariableType.InputRegister))
            {
                var param = DataPointProperties.DataPointParameters.Get(modbusParameters.Datapoint) as ModbusDataPointParameters;
                var transform = ModbusDataPointParameters.SimpleTransformProperty.Get(param);

                // With a transform the variable occupies a single register element and keeps a
                // two-entry value cache, whatever its byte length.
                if (transform != ModbusDataPointSimpleTransform.None)
                {
                    address.ElementCount = 1; //Length of the transform is always defined by length of the variable
                    // BuiltinType stays Invalid when the type lookup above threw, so composite
                    // types reach this error instead of failing the deploy.
                    if (variable.BuiltinType == BuiltInTypeVmUids.Invalid)
                    {
                        DeployTask.EmitError(modbusParameters.DeployParams.Controller, new[] { configuration, device }, GT._("Transformation can only be used for elementary types (not FB/Struct/Array/...)"));
                        modbusParameters.DeployParams.ContainsError = true;
                    }

                    variable.ValueCacheSize = 2;

                }
                else if (modbusParameters.Length <= 1)
                {
                    address.ElementCount = 1;
                    variable.ValueCacheSize = 2;

                    var type = varModel.Type.TryToGetElementaryType(true);
                    if (type != null)
                    {
                        if (BackendHelpers.IsTypeSigned(type))
                        {
                            variable.Transform = new LinearTransform(modbusParameters.DeployParams.Image, BuiltInTypeVmUids.SINT16, 1.0, 0.0);
                        }
                        else
                        {
                            variable.Transform = new LinearTransform(modbusParameters.DeployParams.Image, BuiltInTypeVmUids.UINT16, 1.0, 0.0);
                        }
                    }
                }

                // Runs for every register mapping; with None the default case keeps whatever was
                // set above. Each named option uses SINT16 with offset 0 and its own factor, e.g.
                // Divide10 uses 0.1 and Multiple100 uses 100.
                switch (transform)
                {
                    case ModbusDataPointSimpleTransform.Identity:
                        variable.Transform = new LinearTransform(modbusParameters.DeployParams.Image, BuiltInTypeVmUids.SINT16, 1.0, 0.0);
                        break;
                    case ModbusDataPointSimpleTransform.Multiple10:
                        variable.Transform = new LinearTransform(modbusParameters.DeployParams.Image, BuiltInTypeVmUids.SINT16, 10.0, 0.0);
                        break;
                    case ModbusDataPointSimpleTransform.Multiple100:
                        variable.Transform = new LinearTransform(modbusParameters.DeployParams.Image, BuiltInTypeVmUids.SINT16, 100.0, 0.0);
                        break;
                    case ModbusDataPointSimpleTransform.Divide10:
                        variable.Transform = new LinearTransform(modbusParameters.DeployParams.Image, BuiltInTypeVmUids.SINT16, 0.1, 0.0);
                        break;
                    case ModbusDataPointSimpleTransform.Divide100:
                        variable.Transform = new LinearTransform(modbusParameters.DeployParams.Image, BuiltInTypeVmUids.SINT16, 0.01, 0.0);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // The cast means only ElementaryType instances other than Bool produce the coil
                // error here.
                var elementaryType = varModel.Type as ElementaryType;

                if (elementaryType != null && elementaryType != ElementaryType.Bool)
                {
                    DeployTask.EmitError(modbusParameters.DeployParams.Controller, new[] { configuration, device }, SH.Format(GT._("Mapped variable '{0}' has incompatible type with coil, must be bool"), varModel.VariableFullNameEscaped));
                    modbusParameters.DeployParams.ContainsError = true;
                }
            }

            // Always returns a one-element sequence, including after an error was reported.
            return new ServerVariableBase[]
            {
                variable
            };
        }
    }

    /// <summary>
    /// Handles structure and array variables, which may only map onto holding or input registers,
    /// with no transform, at least two bytes, and a layout whose members line up with their sizes.
    /// </summary>
    internal class ModbusStructureExporter : IServerVariableExporter
    {
        /// <summary>
        /// Marks a type whose size cannot be computed; it propagates upward, so any struct or array
        /// containing such a type is invalid too.
        /// </summary>
        private const int InvalidTypeSize = -1;

        public Protocol DefiningProtocol => ModbusServerProtocol.Key;

        /// <summary>
        /// Follows the DerivedType chain to its final base so aliases of structures or arrays also
        /// match, e.g. a type derived from a type derived from a struct.
        /// </summary>
        public bool Match(LibraryElement variableType)
        {
            var type = variableType as DerivedType;
            while (type != null)
            {
                variableType = type.BaseType;
                type = variableType as DerivedType;
            }

            return variableType is StructureType || variableType is ArrayType;
        }

        public IEnumerable<ServerVariableBase> ExportVariableModel(VariableModel varModel, Object parameters)
        {
            var modbusParameters = parameters as ModbusExporterParams;
            var configuration = modbusParameters.Datapoint.Parent.Parent as Item;
            var device = modbusParameters.Datapoint.Parent as Item;
            var dataPoint = modbusParameters.Datapoint;
            // Same rounding as the elementary exporter: a 6-byte struct becomes 3 registers, and a
            // 5-byte one also 3.
            var length = (ushort)((modbusParameters.Length - 1) / 2 + 1);
            var variable = new ServerVariableVM(modbusParameters.DeployParams.Image, new FqNameAndOffset(varModel.VariableFullNameEscaped, modbusParameters.Offset), modbusParameters.Length, varModel.Type.FullNameIdentifier.EscapedValue);
            var address = new ModbusVariableAddress(modbusParameters.DeployParams.Image, modbusParameters.VarType, (ushort)modbusParameters.StartingRegister, length);
            variable.Address = address;
            // A structured value has no single VM builtin type, so it is set to Invalid
            // explicitly.
            variable.BuiltinType = BuiltInTypeVmUids.Invalid;

            // Layout validation runs before the register-kind checks for every kind, so one data
            // point can collect several errors.
            ValidateUsedTypes(varModel, length, modbusParameters, configuration, device, dataPoint);

            if ((modbusParameters.VarType == ModbusVariableType.HoldingRegister) ||
                (modbusParameters.VarType == ModbusVariableType.InputRegister))
            {
                var dataPointParameters = DataPointProperties.DataPointParameters.Get(modbusParameters.Datapoint) as ModbusDataPointParameters;
                var transform = ModbusDataPointParameters.SimpleTransformProperty.Get(dataPointParameters);

                // The transform and short-length checks are exclusive, so a one-byte variable with
                // a transform reports only the transform error.
                if (transform != ModbusDataPointSimpleTransform.None)
                {
                    DeployTask.EmitError(modbusParameters.DeployParams.Controller, new[] { configuration, device, dataPoint }, GT._("Transformation can only be used for elementary types (not FB/Struct/Array/...)"));
                    modbusParameters.DeployParams.ContainsError = true;
                }
                else if (modbusParameters.Length <= 1)
                {
                    DeployTask.EmitError(modbusParameters.DeployParams.Controller, new[] { configuration, device, dataPoint }, SH.Format(GT._("Mapped variable must be at least 2B"), modbusParameters.Length));
                    modbusParameters.DeployParams.ContainsError = true;
                }

            }
            else
            {
                // Bit mappings can never hold a structure or array, so this branch always reports
                // an error.
                DeployTask.EmitError(modbusParameters.DeployParams.Controller, new[] { configuration, device, dataPoint }, SH.Format(GT._("Mapped variable '{0}' has incompatible type with coil, must be bool"), varModel.VariableFullNameEscaped));
                modbusParameters.DeployParams.ContainsError = true;
            }

            return new ServerVariableBase[]
            {
                variable
            };
        }

        /// <summary>
        /// Reports three separate problems, each setting ContainsError: sections whose size cannot
        /// be computed, sections whose declared size disagrees with their computed or bit size, and
        /// an odd total size that would leave half a register.
        /// </summary>
        private void ValidateUsedTypes(VariableModel varModel, ushort registerCount, ModbusExporterParams modbusParameters, Item channel, Item device, Item dataPoint)
        {
            var exportedType = modbusParameters.TypeSection;
            var typeMap = GetUsedTypeSizes(exportedType);
            // Maps identifiers to elementary types so primitive sections can be checked against
            // their bit size.
            var primitiveTypes = ElementaryType.ElementaryTypes.ToDictionary(t => t.FullNameIdentifier);

            var unalignedTypes = new List<DataTypeSection>();
            var invalidTypes = new List<DataTypeSection>();
            foreach (var pair in typeMap)
            {
                var type = pair.Key;
                var size = pair.Value;

                // A declared Size that differs from the packed sum computed by FillTypeSizes means
                // the section has gaps or extra bytes; the root itself is left out of this list,
                // its size being checked for parity further down.
                if (type.Size != size)
                {
                    if (size == InvalidTypeSize)
                        invalidTypes.Add(type);
                    else if (type != exportedType)
                        unalignedTypes.Add(type);
                }
                else if (primitiveTypes.TryGetValue(type.GetFullNameIdentifier(), out var typeDesc))
                {
                    // For an elementary section whose size matched, the type's size is compared as
                    // bits: it must be whole bytes and equal Size*8, so a 1-bit type stored in 1
                    // byte fails because 1 & 7 is not 0.
                    var bitsize = BackendHelpers.GetTypeSize(typeDesc);
                    if (((bitsize & 7) != 0) || (type.Size * 8 != bitsize))
                        unalignedTypes.Add(type);
                }
            }

            if (invalidTypes.Count > 0)
            {
                DeployTask.EmitError(modbusParameters.DeployParams.Controller, new[] { dataPoint, channel, device },
                    SH.Format(GT._("Variable contains unsupported type(s): {0}"), string.Join(", ", invalidTypes.Select(t => t.GetNameIdentifier().Value))));
                modbusParameters.DeployParams.ContainsError = true;
            }
            if (unalignedTypes.Count > 0)
            {
                DeployTask.EmitError(modbusParameters.DeployParams.Controller, new[] { dataPoint, channel, device },
                    SH.Format(GT._("Variable contains unaligned type(s): {0}"), string.Join(", ", unalignedTypes.Select(t => t.GetNameIdentifier().Value))));
                modbusParameters.DeployParams.ContainsError = true;
            }

            // The root always has an entry because FillTypeSizes writes one for every section it
            // visits, starting with the root. An odd size such as 5 bytes cannot fill whole
            // registers; an invalid root is skipped since it was reported above.
            var rootSize = typeMap[exportedType];
            if ((rootSize != InvalidTypeSize) && ((rootSize & 1) == 1))
            {
                DeployTask.EmitError(modbusParameters.DeployParams.Controller, new[] { dataPoint, channel, device },
                    SH.Format(GT._("Mapped variable is unaligned to modbus registers"), string.Join(", ", unalignedTypes.Select(t => t.GetNameIdentifier().Value))));
                modbusParameters.DeployParams.ContainsError = true;
            }
        }

        /// <summary>
        /// Computes a packed byte size for the root type and every type section reachable from it,
        /// keyed by section.
        /// </summary>
        private static Dictionary<DataTypeSection, int> GetUsedTypeSizes(DataTypeSection rootType)
        {
            var map = new Dictionary<DataTypeSection, int>();
            FillTypeSizes(rootType, map);
            return map;
        }

        /// <summary>
        /// Recursively fills the map, reusing entries already present so shared member types are
        /// computed once. Primitive and enum sections use their own Size, derived sections take
        /// their base's size, and any other section kind becomes InvalidTypeSize.
        /// </summary>
        private static void FillTypeSizes(DataTypeSection typeSection, Dictionary<DataTypeSection, int> map)
        {
            if ((typeSection is PrimitiveTypeSection) || (typeSection is EnumSection))
            {
                map[typeSection] = typeSection.Size;
            }
            else if (typeSection is DerivedTypeSection derivedType)
            {
                if (!map.TryGetValue(derivedType.Type, out var baseSize))
                {
                    FillTypeSizes(derivedType.Type, map);
                    baseSize = map[derivedType.Type];
                }

                map[derivedType] = baseSize;
            }
            else if (typeSection is StructSection structType)
            {
                var totalSize = 0;

                for (int i = 0; i < structType.Fields.Count; ++i)
                {
                    if (!map.TryGetValue(structType.Fields[i].Type, out var memberSize))
                    {
                        FillTypeSizes(structType.Fields[i].Type, map);
                        memberSize = map[structType.Fields[i].Type];
                    }

                    // Once a member is invalid the total stays invalid; without the guard a later
                    // member would be added to -1, so members 2, invalid, 4 would give 3 instead
                    // of -1. Valid members simply add up, e.g. 2 and 4 give 6, with no padding
                    // counted.
                    if (memberSize == InvalidTypeSize)
                        totalSize = InvalidTypeSize;
                    else if (totalSize != InvalidTypeSize)
                        totalSize += memberSize;
                }

                map[structType] = totalSize;
            }
            else if (typeSection is ArraySection arrayType)
            {
                if (!map.TryGetValue(arrayType.Type, out var memberSize))
                {
                    FillTypeSizes(arrayType.Type, map);
                    memberSize = map[arrayType.Type];
                }

                // An array's size is its element size times Count, e.g. 10 elements of 4 bytes
                // give 40; an invalid element type makes the whole array invalid.
                if (memberSize == InvalidTypeSize)
                    map[arrayType] = InvalidTypeSize;
                else
                    map[arrayType] = memberSize * arrayType.Count;
            }
            else
            {
                map[typeSection] = InvalidTypeSize;
            }
        }
    }

	/// <summary>
	/// Groups a channel id with driver sections and an array of driver channel ids; it has no
	/// behaviour of its own.
	/// </summary>
	public class NetChannelHelper
	{
		public UInt32 ChannelId { get; set; }
		public DriverSection[] DriverSections { get; set; }
		public UInt32[] DriversChannelId { get; set; }
	}
}
