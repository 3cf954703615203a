using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Request z pstepu pro zaznam spotrebni charakteristiky
    /// </summary>
    [SerializationGuid("1FFC2702-E48F-45F2-BBA9-12D3D89CB68A")]
    public class GetHistPStepResponse : IRalrovoSerializable
    {
        
        /// <inheritdoc/>
        public string DefaultName => "histPStepResponse";

        /// <inheritdoc/>
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        /// <inheritdoc/>
        public void ReadFrom(IReader reader)
        {
            // This type can only be written; any attempt to read it throws.
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public void WriteTo(IWriter writer)
        {
            // XML priklad
            //<histPStepResponse>
            //	<xxx xmlns="http://dev.vendor.example/scada/datapoints">nejaka hodnota</xxx>
            //</histPStepResponse>

            writer.WriteValueAsElement("http://dev.vendor.example/scada/datapoints", "xxx", "nejaka hodnota");
        }
    }
}
