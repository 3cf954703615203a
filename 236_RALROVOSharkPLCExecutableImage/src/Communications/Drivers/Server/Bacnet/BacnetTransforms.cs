/*
 * Two BACnet server variable transforms, one for weekly schedules and one for exception schedules.
 * Each passes the base a fixed transform id with an invalid built-in type and stores a target item
 * type.
 */
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Bacnet
{
	public class BacnetWeeklyScheduleTrans : IServerVariableTransform
	{
		/// <summary>
		/// Defaults to Bool, though each constructor overwrites it.
		/// </summary>
		private StTargetType m_TpgItemType = StTargetType.Bool;
		public BacnetWeeklyScheduleTrans(SharkExecutableImage image, StTargetType tpgItemType) : base(image, 256u, BuiltInTypeVmUids.Invalid)
		{
			m_TpgItemType = tpgItemType;
		}

		public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
		{
			base.Write(bw, uidMapper, partInfo);
			// The target item type follows the base transform data as a single byte.
			GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_TpgItemType, bw);
		}
	}

	public class BacnetExceptionScheduleTrans : IServerVariableTransform
	{
		private StTargetType m_TpgItemType = StTargetType.Bool;
		public BacnetExceptionScheduleTrans(SharkExecutableImage image, StTargetType tpgItemType) : base(image, 257u, BuiltInTypeVmUids.Invalid)
		{
			m_TpgItemType = tpgItemType;
		}

		public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
		{
			base.Write(bw, uidMapper, partInfo);
			GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_TpgItemType, bw);
		}
	}
}
