using System;

namespace RALROVO.Drivers.SscpParser
{
    /// <summary>
    /// 
    /// </summary>
    public struct DataTransferProperties
    {
        /// <summary>
        /// 
        /// </summary>
        public uint Size;

        /// <summary>
        /// 
        /// </summary>
        public DateTime TimeStamp;

        /// <summary>
        /// 
        /// </summary>
        public ushort Crc;

        /// <summary>
        /// 
        /// </summary>
        public ushort CalculatedCrc;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="size"></param>
        /// <param name="timeStamp"></param>
        /// <param name="crc"></param>
        public DataTransferProperties(uint size, DateTime timeStamp, ushort crc)
        {
            Size = size;
            TimeStamp = timeStamp;
            Crc = crc;
            // CalculatedCrc starts at 0xffff, not 0. A struct built here therefore differs from
            // default(DataTransferProperties), whose CalculatedCrc is 0.
            CalculatedCrc = 0xffff;
        }
    }
}
