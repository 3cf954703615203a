/*
 * Turns one Modbus client data point into a ModbusVariableAddress for the executable image. It
 * reads the point's offsets, byte count, byte order and ST type, checks that the group's Modbus
 * function matches the group's read or write direction, and checks the point against the byte size
 * of the group's data area from GetBytesCount. Configuration problems are reported through
 * DeployTask and mark the deploy parameters as containing an error. An invalid type yields null,
 * and a function that contradicts the group direction throws.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Modbus;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks {
	static partial class SetupImage {
		internal partial class ModbusDeploy : RealTimeChannelDeployHelper {
			protected override VariableAddress CreateVariableAddress(Item dataPoint, Item group, Item device, Item channel, VariableGroup variableGroup) {
				var faddress = CreateVariableFqNameAndOffset(dataPoint);
				var modbusDataPoint = (ModbusDataPointParameters)DataPointProperties.DataPointParameters.Get(dataPoint);
				var modbusGroup = (ModbusGroupParameters)DataPointProperties.GroupParameters.Get(group);
				var groupType = DataPointProperties.GroupTypeProperty.Get(dataPoint);
				// Write-only groups carry the reverse-mapped variables and read-only groups the
				// forward-mapped ones; any other group type leaves this null.
				string[] revVariables = null;
				if (groupType == GroupTypeEnum.WriteOnly) {
					revVariables = m_DeployParams.Bindings[dataPoint].RevUserMappedVariableFqNames;
				}
				if (groupType == GroupTypeEnum.ReadOnly) {
					revVariables = m_DeployParams.Bindings[dataPoint].FwdUserMappedVariableFqNames;
				}
				//variable address
				UInt16 dataOffset = ModbusDataPointParameters.DataOffsetProperty.Get(modbusDataPoint);
				byte bitOffset = ModbusDataPointParameters.BitOffsetProperty.Get(modbusDataPoint);
				UInt16 byteCount = ModbusDataPointParameters.ByteCountProperty.Get(modbusDataPoint);
				UInt32 arrayTypeLength = DataPointProperties.ArrayTypeLength.Get(dataPoint);
				string deviceAndDataPointIdent = device.GetName() + "." + dataPoint.GetName();

				var type = DataPointProperties.TypeProperty.Get(dataPoint);
				// Only elementary ST types are accepted here; anything else is reported and no
				// address is produced for this data point.
				if (type == null || type.Element is not ElementaryType) {
					DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device, dataPoint }, GT._("Unknown or invalid assigned ST type"));
					return null;
				}
				LibraryElement dataTypeElement = type.Element;
				bool isSigned = BackendHelpers.IsTypeSigned(dataTypeElement as ElementaryType);
				// The type size is in bits, so a 16-bit type gives 2 bytes; a 1-bit type gives 0,
				// which is raised to 1 below so the data area check still counts a whole byte.
				int dataTypeSize = BackendHelpers.GetTypeSize(dataTypeElement as ElementaryType) / 8;
				if (dataTypeSize < 1)
				{
					dataTypeSize = 1;
				}
				UInt16 writeOffsetGap = ModbusDataPointParameters.WriteOffsetGapProperty.Get(modbusDataPoint);
				// If the byte order cannot be transformed for this byte count, the error is
				// reported and flagged, but the address is still built with this zero-filled
				// 8-byte default.
				byte[] masks = new byte[8];
				try
				{
					masks = TransformByteOrder(ModbusDataPointParameters.ByteOrderProperty.Get(modbusDataPoint), byteCount);
				}
				catch (ArgumentException aex)
				{
					DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device, dataPoint }, aex.Message);
					m_DeployParams.ContainsError = true;
				}
				var commDataType = IOBinaryParsingBaseParameters.VariableType.BuiltIn;
				// The communication value type stays built-in unless the data point sets an
				// explicit non-default value.
				if (DataPointProperties.CommValueTypeProperty.TryGetNonDefaultValue(dataPoint, out var dataType))
				{
					commDataType = (IOBinaryParsingBaseParameters.VariableType)dataType;
				}
				var modbusDataParams = new IOBinaryParsingBaseParameters(commDataType, dataOffset, bitOffset, byteCount, arrayTypeLength, isSigned);
				var functionCode = ModbusGroupParameters.ModbusFunctionProperty.Get(modbusGroup);
				var bytesCount = GetBytesCount(ModbusGroupParameters.ElementQuantityProperty.Get(modbusGroup), functionCode);
				// A read-only group may not use a write function, and any other group may not use
				// a read function; such a mismatch throws instead of being reported, which ends
				// this data point's deployment.
				if (groupType == GroupTypeEnum.ReadOnly)
				{
					if (functionCode == ModbusFunctionCodeEnum.WriteSingleCoil ||
						functionCode == ModbusFunctionCodeEnum.WriteMultipleCoils ||
						functionCode == ModbusFunctionCodeEnum.WriteSingleRegister ||
						functionCode == ModbusFunctionCodeEnum.WriteMultipleRegisters)
					{
						throw new RealTimeChannelSetupImageException(GT._("Invalid function for read only group"), new Item[] { channel, device, dataPoint });
					}
				}
				else
				{
					if (functionCode == ModbusFunctionCodeEnum.ReadCoils ||
						functionCode == ModbusFunctionCodeEnum.ReadDiscreteInputs ||
						functionCode == ModbusFunctionCodeEnum.ReadHoldingRegisters ||
						functionCode == ModbusFunctionCodeEnum.ReadInputRegister)
					{
						throw new RealTimeChannelSetupImageException(GT._("Invalid function for write only group"), new Item[] { channel, device, dataPoint });
					}
				}
				// Tells the data area check whether the group writes; the write offset gap is
				// passed alongside.
				var fun = false;
				if (functionCode == ModbusFunctionCodeEnum.WriteSingleCoil ||
					functionCode == ModbusFunctionCodeEnum.WriteMultipleCoils ||
					functionCode == ModbusFunctionCodeEnum.WriteSingleRegister ||
					functionCode == ModbusFunctionCodeEnum.WriteMultipleRegisters)
				{
					fun = true;
				}

				var warnMsg = "";
				// A failed check is an error, while a passing check may still return a message,
				// which is then shown as a warning.
				if (!modbusDataParams.ValidateAgainstDataArea((uint)bytesCount, (uint)dataTypeSize, fun, writeOffsetGap, out warnMsg))
				{
					DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device, dataPoint }, warnMsg);
					m_DeployParams.ContainsError = true;
				}
				else if (warnMsg != ""){
					DeployTask.EmitWarning(m_DeployParams.Controller, new Item[] { channel, device, dataPoint }, warnMsg);
				}
				return new ModbusVariableAddress(variableGroup, faddress, revVariables, modbusDataParams, writeOffsetGap, masks);
			}

			/// <summary>
			/// Converts a group's element quantity into the bytes of its data area: coils and
			/// discrete inputs pack eight to a byte rounded up, so 10 coils give (10+7)/8 = 2
			/// bytes, and registers take two bytes each, so 5 registers give 10. Any other function
			/// code gives 0.
			/// </summary>
			private int GetBytesCount(int elementCount, ModbusFunctionCodeEnum functionCode) {
				switch (functionCode) {
					case ModbusFunctionCodeEnum.ReadCoils:
					case ModbusFunctionCodeEnum.ReadDiscreteInputs:
					case ModbusFunctionCodeEnum.WriteSingleCoil:
					case ModbusFunctionCodeEnum.WriteMultipleCoils:
						return (elementCount+7) / 8;

					case ModbusFunctionCodeEnum.ReadHoldingRegisters:
					case ModbusFunctionCodeEnum.ReadInputRegister:
					case ModbusFunctionCodeEnum.WriteSingleRegister:
					case ModbusFunctionCodeEnum.WriteMultipleRegisters:
						return elementCount * 2;
				}
				return 0;
			}
		}
	}
}
