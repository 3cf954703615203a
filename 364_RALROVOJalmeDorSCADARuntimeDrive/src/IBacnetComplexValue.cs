/*
 * Contract for a complex value that a BacnetClient can size, decode and encode. Each call takes
 * the client, a byte buffer and a position in it.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// generic used for complex type
    /// </summary>
    public interface IBacnetComplexValue
    {
        int GetValueLength(BacnetClient client, byte[] value, int valuePos);

        int Decode(BacnetClient client, byte[] value, int valuePos, int valueLength);

        int Encode(BacnetClient client, byte[] value, int offset);
    }
}
