/*
 * Holds one IEC 104 metadata group. Its flag byte's bits with values 2 and 4 decide whether the
 * comm-error and timestamp references are serialized.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870
{
    public class Iec104MetadataGroup
    {
        public byte Flags
        {
            get;
            set;
        }

        public FqNameAndOffset TimeStamp
        {
            get;
            set;
        }

        public FqNameAndOffset CommError
        {
            get;
            set;
        }
    }
}
