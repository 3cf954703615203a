using System;
using System.Linq;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net;

namespace RALROVO.SharkPLC.NetDriver.Shared
{
    /// <summary>
    /// A variable group of the image as a driver works on it: its group address, its variable
    /// addresses and, for each of them, the value with its place in the group's value block
    /// (target type, data offset and bit offset taken from the variable address).
    /// </summary>
    public class GroupContext<TGroupAddress, TVariableAddress>
        where TGroupAddress : GroupAddress
        where TVariableAddress : IntegrationNetVariableAddress
    {
        public GroupContext(VariableGroup group)
        {
            GroupAddress = (TGroupAddress)group.GroupAddress;
            Addresses = group.VariableAddresses.Cast<TVariableAddress>().ToArray();
            SerializationInfos = Addresses.Select(a => new ValueWithSerializationInfo(a.TargetType, a.DataOffset, a.BitOffset)).ToArray();
        }

        public TGroupAddress GroupAddress { get; }

        public TVariableAddress[] Addresses { get; }

        public ValueWithSerializationInfo[] SerializationInfos { get; }

        /// <summary>
        /// Takes each variable's value from the value block of a write request.
        /// </summary>
        public void SetValuesFromWriteFrame(ReadOnlySpan<byte> values)
        {
            foreach (var info in SerializationInfos)
            {
                info.RetrieveValue(values);
            }
        }
    }
}
