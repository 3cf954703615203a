/*
 * Names the SSCP TCP data-source protocol through one shared Key instance. SupportedCoProtocols
 * returns null rather than an empty sequence, so enumerating it directly throws.
 */
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.DataSource
{
	public class SscpTcpDataSourceProtocol : Protocol
	{
		#region Properties

		public override string Kind => "dataSource";
		public override string Name => "SSCP TCP";

		public override IEnumerable<Protocol> SupportedCoProtocols => null;

		#endregion Properties

		#region Fields

		public static readonly Protocol Key = new SscpTcpDataSourceProtocol();

		#endregion Fields
	}
}
