/*
 * Decides, for one web request, whether compression is allowed.
 */
using System.ServiceModel.Web;

namespace RALROVO.SCADA.Shared.Plugins.Modules
{
	public delegate bool CompressionAllowedDelegate(WebOperationContext webOperationContext);
}
