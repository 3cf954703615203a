/*
 * Names the client script core and builds it for the DataPoint passed first. A first argument that
 * is not a DataPoint reaches the constructor as null.
 */
namespace RALROVO.SCADA.Data.BasicDPCores
{
    using RALROVO.SCADA.Shared.Data;
    using RALROVO.SCADA.Shared.Plugins.DataPoints;

    public class ClientScriptDescription : DPCoreDescription
    {
        public ClientScriptDescription()
            : base("Client script") { }

        public override DPCore CreateInstance(params object[] creationParameters)
        {
            return new ClientScript(creationParameters[0] as DataPoint);
        }
    }
}
