/*
 * Declares a client driver section with no communications error variable and no priority refresh
 * variable. It passes '.', 'N', 'T', 'S' to the base class, packed into one 32-bit value with '.'
 * in the highest byte. Its constructor differs from the port monitor section's only in that final
 * character.
 */
using System;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net
{
    public class RtNetDriverSignalingSection : ClientDriverSection
    {
        public RtNetDriverSignalingSection(SharkExecutableImage image,
            ulong sectionCustomDataLikeVersion)
            : base(image,
                  FqNameAndOffset.Empty, // this driver doesn't support a communications error variable 
                  FqNameAndOffset.Empty, // this driver doesn't support a priority refresh variable 
                  sectionCustomDataLikeVersion,
                  '.' << 24 | 'N' << 16 | 'T' << 8 | 'S' << 0)
        { }

        public override DeviceAddress CreateDeviceAddress()
        {
            throw new NotImplementedException();
        }

        public override GroupAddress CreateGroupAddress(VariableGroup group)
        {
            throw new NotImplementedException();
        }

        public override VariableAddress CreateVariableAddress(VariableGroup group)
        {
            throw new NotImplementedException();
        }
    }
}
