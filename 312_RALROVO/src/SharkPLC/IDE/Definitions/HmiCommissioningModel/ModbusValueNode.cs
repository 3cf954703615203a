/*
 * Represents one Modbus commissioning value built from an instance model. It derives the Modbus
 * addressing (device address, function, read and write commands, byte order, start and count) once
 * at construction. It then resolves or creates segment nodes for nested members from a chain of
 * instance models.
 */
using System;
using RALROVO.Core.Extensions;
using RALROVO.Core.Platforms;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel
{
	public sealed class ModbusValueNode : CommunicationValueBase<ModbusValueSegment, ModbusValueNode>, ICommissioningNode<InstanceModbusParameters>
	{
		private readonly InstanceModel m_Source;
		private StatusFlags m_Status;

		public byte DeviceAddress { get; }
		public ModbusFunctionCodeEnum Function { get; }
		public ModbusDriverCommand ReadCommand { get; }
		public ModbusDriverCommand WriteCommand { get; }
		public Endianness Endianness { get; }
		public ushort StartingElement { get; }
		public ushort ElementCount { get; }

		public ICommissioningValueStore Owner { get; }

		public override ITypeDefinition Type => m_RootSegment.Type;
		
		public StatusFlags Status
		{
			get => m_Status;
			set => ChangeProperty(ref m_Status, value);
		}

		internal ModbusValueNode(InstanceModel source, ModbusCommissioningValueStore owner)
			: base(GetInitialSubValueSize(source.ResolvedType))
		{
			m_Source = source;
			// Must come before the ElementCount calculation, which reads Type through this root
			// segment.
			m_RootSegment = new(this, 0, source.ResolvedType, 0, 0);
			Owner = owner;

			var parameters = m_Source.GetSpecificParameters<InstanceModbusParameters>();
			
				DeviceAddress = owner.DeviceAddress;
				Function = parameters.Function;
				ReadCommand = Function.GetReadDriverCommand();
				WriteCommand = Function.GetWriteDriverCommand();
				Endianness = parameters.Endianness;
				StartingElement = (ushort)parameters.StartingElement.Clamp(1, 65536);
				// Coil functions need one coil per bit, so a 2-byte type gives 16; other functions
				// use 16-bit registers rounded up, so 3 bytes give 2. The result is clamped to fit
				// a ushort.
				ElementCount = (ushort)((Function switch
				{
					ModbusFunctionCodeEnum.ReadCoils or ModbusFunctionCodeEnum.WriteSingleCoil or ModbusFunctionCodeEnum.WriteMultipleCoils =>
						Type.Size * 8,
					_ => (Type.Size + 1) / 2
				}).Clamp(0, 65535));
		}

		public ICommissioningValueSegment ResolveSegment(ReadOnlySpan<InstanceModel> modelChain, bool createIfNotPresent)
		{
			if (modelChain.Length == 0) return null;
			// A single-element chain is the node's own root.
			if (modelChain.Length == 1) return RootSegment;

			ITypeDefinition type = null;
			int offset = 0, depth = 0, valueIndex = 0;

			// Only the last model's offset, type and value index survive the loop, and depth
			// becomes the chain length minus one: a chain of three yields depth 2 with values from
			// modelChain[2].
			for (var i = 1; i < modelChain.Length; i++)
			{
				var model = modelChain[i];

				depth++;
				offset = model.Offset;
				type = model.ResolvedType;
				valueIndex = model.ValueIndex;
			}
			
			return GetCreateSegmentNode(createIfNotPresent, type, offset, depth, valueIndex);
		}

		protected override ModbusValueSegment CreateSegmentNode(ModbusValueNode owner, int offset, ITypeDefinition type,
																int depth, int valueIndex)
		{
			return new ModbusValueSegment(owner, offset, type, depth, valueIndex);
		}

		/// <summary>
		/// Value passed to the base constructor, derived from the type's sub-value count: counts up
		/// to 8 are kept as is, 20 gives 11, 200 gives 51, and a null type gives 0.
		/// </summary>
		private static int GetInitialSubValueSize(ITypeDefinition type)
		{
			var valueCount = type?.GetSubValueCount() ?? 0;
			return valueCount <= 8 ? valueCount :
				   valueCount > 128 ? valueCount / 4 + 1 : valueCount / 2 + 1;
		}

		/// <summary>
		/// True only when every bit in flags is set, so an empty flags value is always true.
		/// </summary>
		public bool IsState(StatusFlags flags) => ((Status & flags) == flags);
	}
}
