/*
 * Defines the Modbus form of a commissioning value segment, adding nothing to the shared segment
 * base beyond tying it to ModbusValueNode.
 */
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel
{
	public sealed class ModbusValueSegment : CommunicationValueSegmentBase<ModbusValueNode, ModbusValueSegment>,
											 ICommissioningValueSegment
	{
		/// <summary>
		/// ModbusValueNode creates these for its root and through CreateSegmentNode; the arguments
		/// go to the base unchanged.
		/// </summary>
		public ModbusValueSegment(ModbusValueNode owner, int offset, ITypeDefinition type, int depth, int valueIndex)
			: base(owner, offset, type, depth, valueIndex)
		{
		}
	}
}
