/*
 * Hands every request to the environment held by ServerEnvironmentManagementModule and completes
 * when that processing completes.
 */
using System;
using System.Threading.Tasks;
using System.Web;

namespace RALROVO.SCADA.Extensions.Iis
{
	public class ForwardingApi : HttpTaskAsyncHandler
	{
		public override async Task ProcessRequestAsync(HttpContext context)
		{
			await ServerEnvironmentManagementModule.Environment.ProcessRequestAsync(context);
		}

		public override bool IsReusable { get { return true; } }	
	}
}
