using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using Task = System.Threading.Tasks.Task;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Net.SollaRix.Communications.Drivers.Client.SollaRix;
using RALROVO.SharkPLC.NetDriver.Shared;

namespace RALROVO.SharkPLC.NetDriver.SollaRix;


/// <summary>
/// Factory of the <see cref="ZendetorSection"/> PLC driver flavour.
/// </summary>
public class SollaRixDriverFactory : INetDriverFactory
{
	/// <inheritdoc />
	public IEnumerable<Type> SupportedDriverTypes =>
		[
			typeof(ZendetorSection)
		];


	/// <inheritdoc />
	public INetDriver? CreateDriver(IntegrationDriverSection driverSection, INetServerSink serverSink) =>
		driverSection switch
		{
			ZendetorSection driver =>
				new SollaRixDriver(driver, serverSink),
			_ =>
				null
		};
}
