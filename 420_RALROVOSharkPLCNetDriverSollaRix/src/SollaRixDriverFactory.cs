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
