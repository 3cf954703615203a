/*
 * Identifies a CAN endpoint by a port parameter object fixed at construction and a settable device
 * address, and bases equality and hashing on both.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    using RALROVO.SharkPLC.ExecutableImage.Can;
    using System;

    class MtuCanEndpoint
    {
        public CanPortParameters PortParameters
        {
            get { return m_CanPortParameters; }
        }

        private readonly CanPortParameters m_CanPortParameters = new CanPortParameters(0, CanPortBitRates.CBR_125000);

        private uint m_DeviceAddress;
        public uint DeviceAddress
        {
            get
            {
                return m_DeviceAddress;
            }
            set
            {
                m_DeviceAddress = value;
            }
        }

        public override int GetHashCode()
        {
            // The two hashes are combined with XOR, and a uint hashes to its own value, so address
            // 5 gives portHash ^ 5. Changing DeviceAddress therefore changes the hash.
            return m_CanPortParameters.GetHashCode() ^ m_DeviceAddress.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var other = obj as MtuCanEndpoint;
            // Null, or an object of any other type, makes the cast yield null, and the method
            // returns false.
            if (other != null)
                return this.m_CanPortParameters.Equals(other.PortParameters) && this.DeviceAddress == other.DeviceAddress;

            return false;
        }
    }
}
