/*
 * Declares a client driver section that forwards the caller's communications error and priority
 * refresh variables to the base class. With them it passes '.', 'N', 'T', 'D' packed into one
 * 32-bit value, '.' in the highest byte. Unlike the port monitor and signaling sections, it
 * accepts both variables.
 */
using System;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net
{
    public class RtNetDriverSection : ClientDriverSection
    {
        public RtNetDriverSection(SharkExecutableImage image, FqNameAndOffset commErrorVariable, FqNameAndOffset prioRefreshVariable, ulong sectionCustomDataLikeVersion)
            : base(image,
                  commErrorVariable,
                  prioRefreshVariable,
                  sectionCustomDataLikeVersion,
                  '.' << 24 | 'N' << 16 | 'T' << 8 | 'D' << 0)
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
