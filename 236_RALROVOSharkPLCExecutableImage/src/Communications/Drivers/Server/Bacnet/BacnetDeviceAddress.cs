/*
 * Server-side BACnet device holding a network address, a device instance, a management password
 * and notification classes, written into the image at a depth set by the section version. Version
 * 1 stores the address type, address and instance; version 2 adds the password; version 3 adds the
 * notification classes. ReadAddress restores the address, the instance and, from version 2, the
 * password. The two compare methods are handed to List.Sort during writing.
 */
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Bacnet;
using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Bacnet
{
		public class BacnetDeviceAddress : ServerDeviceAddress
		{
				private IBacnetAddress m_Address;
				private string m_DeviceMgmtPassword = "";
				private System.UInt32 m_DeviceInstance;
				private System.Collections.Generic.List<BacnetNotificationClass> m_NotificationClasses = new System.Collections.Generic.List<BacnetNotificationClass>();

				public IBacnetAddress Address {
					get { return m_Address; }
					set { m_Address = value; }
				}

				public System.UInt32 DeviceInstance {
					get { return m_DeviceInstance; }
					set { m_DeviceInstance = value; }
				}

				public string DeviceMgmtPassword {
					get { return m_DeviceMgmtPassword; }
					set { m_DeviceMgmtPassword = value; }
				}

				public System.Collections.Generic.List<BacnetNotificationClass> NotificationClasses {
					get { return m_NotificationClasses; }
				}

				public BacnetDeviceAddress(SharkExecutableImage image, IBacnetAddress address, System.UInt32 deviceInstance) : base(image)
				{
						this.m_Address = address;
						this.m_DeviceInstance = deviceInstance;
				}

				/// <summary>
				/// Null sorts before any instance, and two nulls compare equal; otherwise classes
				/// are ordered by ascending ClassId.
				/// </summary>
				public int CompareNotificationClasses(BacnetNotificationClass v1, BacnetNotificationClass v2)
				{
						if (v1 == null)
						{
								if (v2 == null)
								{
										return 0;
								}
								return -1;
						}
						else if (v2 == null)
						{
								return 1;
						}
						if (v1.ClassId == v2.ClassId)
						{
								return 0;
						}
						if (v1.ClassId < v2.ClassId)
						{
								return -1;
						}
						return 1;
				}

				/// <summary>
				/// Uses the same ordering rules as CompareNotificationClasses, keyed on ObjectId.
				/// </summary>
				public int CompareNotificationClassesEvents(BacnetNotificationClassEvent v1, BacnetNotificationClassEvent v2)
				{
						if (v1 == null)
						{
								if (v2 == null)
								{
										return 0;
								}
								return -1;
						}
						else if (v2 == null)
						{
								return 1;
						}
						if (v1.ObjectId == v2.ObjectId)
						{
								return 0;
						}
						if (v1.ObjectId < v2.ObjectId)
						{
								return -1;
						}
						return 1;
				}

				protected override void WriteAddress(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
				{
						// The type byte comes first, so a reader can choose the address kind
						// before reading its body.
						GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_Address.Type, bw);
						m_Address.Write(Image.Endianness, bw, 0ul);
						GenericBitConverter.WriteUInt32(Image.Endianness, m_DeviceInstance, bw);

						if (partInfo.SectionVersion >= 2)
						{
								// A null password is written as empty, so the field is present
								// from version 2 on.
								GenericBitConverter.WriteTerminatedString(Image.Endianness, string.IsNullOrEmpty(m_DeviceMgmtPassword) ? "" : m_DeviceMgmtPassword, false, bw);

								if (partInfo.SectionVersion >= 3)
								{
										GenericBitConverter.WriteUInt32(Image.Endianness, (uint)m_NotificationClasses.Count, bw);
										for (int i = 0; i < m_NotificationClasses.Count; i++)
										{
												m_NotificationClasses[i].Write(Image.Endianness, uidMapper, bw);
												// Each class's events, and then the class list, are
												// sorted after being written, so the sorted order
												// applies to the in-memory lists from then on.
												m_NotificationClasses[i].Events.Sort(CompareNotificationClassesEvents);
										}
										m_NotificationClasses.Sort(CompareNotificationClasses);
								}
						}
				}

				protected override void ReadAddress(BinaryReader br, ImagePartSimpleInfo partInfo)
				{
						// Type 0 replaces the address with BacnetAddressNone. For any other type,
						// the existing address object is reused and must already be of the
						// matching kind.
						if (GenericBitConverter.ReadUInt8(Image.Endianness, br) == 0)
						{
								m_Address = new BacnetAddressNone();
						}
						if (m_Address != null)
						{
								m_Address.Read(Image.Endianness, br, 0ul);
						}
						m_DeviceInstance = GenericBitConverter.ReadUInt32(Image.Endianness, br);
						if (partInfo.SectionVersion >= 2)
						{
								m_DeviceMgmtPassword = GenericBitConverter.ReadTerminatedString(Image.Endianness, false, br);
						}
				}

				public override bool Equals(object obj)
				{
						return m_Address.Equals(obj);
				}

				protected override ServerVariableAddress CreateServerVariableAddress()
				{
						// Returns a blank variable address (object 0, property 0, Null tag).
						return new BacnetServerVariableAddress(Image);
				}
		}
}
