/*
 * Maps a section marker read from the image to a new server driver section of the matching
 * protocol. AvailableMarkers lists exactly the four markers that the switch in CreateSection
 * handles, so the two must be kept in step whenever a driver is added.
 */
using System.Collections.Generic;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Bacnet;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server
{
    public class BaseServerDriverCreator : ISectionCreator
    {
        public IEnumerable<uint> AvailableMarkers { get; }

        public BaseServerDriverCreator()
        {
            AvailableMarkers = new uint[] { 
            0x3531_3034, //IEC 60870-5-104 over TCP
            0x4442_4143, //BACnet over UDP
            0x4D4F_9454, //Modbus TCP
            0x4D4F_9452, //Modbus RTU
            };
        }

        /// <summary>
        /// An unknown marker returns default(T), which is null because T is constrained to a class.
        /// A known marker also yields null when the created section is not a T, because of the as
        /// cast.
        /// </summary>
        public T CreateSection<T>(ImagePartBase parent, uint marker, ulong sectionCustomDataLikeVersion) where T : ImagePartBase
        {
            switch (marker)
            {
                case 0x3531_3034: return new Iec104TcpServer(parent.Image, sectionCustomDataLikeVersion) as T;
                case 0x4442_4143: return new BacnetUdpServer(parent.Image, sectionCustomDataLikeVersion) as T;
                case 0x4D4F_9454: return new ModbusTcpServer(parent.Image, sectionCustomDataLikeVersion) as T;
                case 0x4D4F_9452: return new ModbusRtuServer(parent.Image, sectionCustomDataLikeVersion) as T;
                default: return default(T);
            }
        }
    }
}
