/*
 * Decides for each OperationContext whether a GET response may be compressed.
 */
using System.ServiceModel;
using System.Runtime.Serialization.Json;
using RALROVO.Core.Access.Client;

namespace RALROVO.SCADA.Shared.Plugins.Modules
{
    public delegate bool CompressionAllowedDelegate(OperationContext context);
}
