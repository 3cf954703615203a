/*
 * BACnet UDP server section that maps its section version to an infrastructure sub-part version
 * and creates blank device addresses.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Bacnet
{
		public class BacnetUdpServer : ServerDriverSection
		{
				public BacnetUdpServer(SharkExecutableImage image, ulong sectionCustomDataLikeVersion) : base(image, sectionCustomDataLikeVersion, 1145192771u)
				{
				}

				protected override uint GetInfrastructureSubPartVersion(ulong sectionVersion)
				{
						// Versions 2 and 3 map to 2; version 1 and any other value, such as 4, map
						// to 1.
						switch(sectionVersion) {
								case 1:
										return 1;
								case 2:
								case 3:
										return 2;
								default:
										return 1;
						}
				}

				protected override ServerDeviceAddress CreateServerDeviceAddress()
				{
						// Starts with no address and instance 0, leaving reading to fill them in.
						return new BacnetDeviceAddress(Image, null, 0);
				}
		}
}
