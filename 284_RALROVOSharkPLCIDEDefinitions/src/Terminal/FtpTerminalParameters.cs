/*
 * Declares the FTP terminal's connection settings as aggregable property definitions, each with a
 * string key and a default value. A static companion class attaches display names, hints,
 * property-grid order and hiding to the parameters type and to each property. A singleton protocol
 * object marks FTP as a terminal-kind protocol, and every parameters instance reports it as its
 * defining protocol. All the definitions and metadata live in static readonly fields tagged with
 * ItemDefinition/Definition attributes, and the shown code never reads the metadata fields
 * directly.
 */
using System;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Terminal
{
	/// <summary>
	/// Device parameters for an FTP terminal; the static fields below are shared definitions, and
	/// values for a particular item are read through the definition (the pattern used elsewhere is
	/// Property.Get(item)).
	/// </summary>
	public class FtpTerminalParameters: DeviceParameters
	{
		/// <summary>
		/// Key "FtpTerminalParameters.user", default "root"; the key string identifies the
		/// property, so changing it detaches values already stored under the old key.
		/// </summary>
		[ItemDefinition, Definition(typeof(FtpTerminalParameters))]
		public static readonly PropertyDefinitionBase<string> User = PropertyDefinitions.DefineAggregable<string>( "FtpTerminalParameters.user", "root");
		
		[ItemDefinition, Definition(typeof(FtpTerminalParameters))]
		public static readonly PropertyDefinitionBase<string> Password = PropertyDefinitions.DefineAggregable<string>( "FtpTerminalParameters.password", "root99");
		
		[ItemDefinition, Definition(typeof(FtpTerminalParameters))]
		public static readonly PropertyDefinitionBase<string> Host = PropertyDefinitions.DefineAggregable<string>( "FtpTerminalParameters.host", "localhost");
		
		/// <summary>
		/// Defaults to 21, the standard FTP control port; no range check is applied here, so any
		/// int is accepted.
		/// </summary>
		[ItemDefinition, Definition(typeof(FtpTerminalParameters))]
		public static readonly PropertyDefinitionBase<int> TcpPort = PropertyDefinitions.DefineAggregable<int>( "FtpTerminalParameters.port", 21);
		
		/// <summary>
		/// Off by default, which leaves any transfer-mode choice to the code that consumes this
		/// value.
		/// </summary>
		[ItemDefinition, Definition(typeof(FtpTerminalParameters))]
		public static readonly PropertyDefinitionBase<bool> BinaryTransfer = PropertyDefinitions.DefineAggregable<bool>( "FtpTerminalParameters.binarytransfer", false);
		
		/// <summary>
		/// Defaults to "/"; the metadata below hides this property from the grid, so users cannot
		/// edit it there.
		/// </summary>
		[ItemDefinition, Definition(typeof(FtpTerminalParameters))]
		public static readonly PropertyDefinitionBase<string> Path = PropertyDefinitions.DefineAggregable<string>( "FtpTerminalParameters.path", "/");
		
		
		/// <summary>
		/// Returns the same shared FtpTerminalProtocol.Key object for every instance, tying these
		/// parameters to the FTP protocol.
		/// </summary>
		public override Protocol DefiningProtocol
		{
			get { return m_DefiningProtocol; }
		}

		/// <summary>
		/// Initialized per instance from the static singleton, so this triggers
		/// FtpTerminalProtocol's static initialization before first use.
		/// </summary>
		readonly Protocol m_DefiningProtocol = FtpTerminalProtocol.Key;
	}
	
	static class FtpTerminalParametersMetadata
	{
		/// <summary>
		/// Type-level metadata: groups the properties under "FTP Parameters" and hides the whole
		/// type in the property grid.
		/// </summary>
		[ItemDefinition, Definition(typeof(Type))]
		static readonly MetadataDefinition m_FtpParametersTypeMetadata
				= MetadataDefinition.Create(typeof(FtpTerminalParameters),
				                            MetadataProperties.PropertyGridGroupName, GT._("FTP Parameters"),
				                            MetadataProperties.HideInPropertyGrid, true
				                            );

		/// <summary>
		/// PropertyGridOrder rises by 10 per property (Username 10, Password 20, Host 30, TCP Port
		/// 40, Binary transfer 50, Path 60), which fixes their display order.
		/// </summary>
		[ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_FtpUsernamePropertyMetadata
				= MetadataDefinition.Create(FtpTerminalParameters.User,
				                            MetadataProperties.DisplayName, GT._("Username"),
				                            MetadataProperties.Hint, GT._(""),
				                            MetadataProperties.PropertyGridOrder, 10
				                            );

		[ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_FtpPasswordPropertyMetadata
				= MetadataDefinition.Create(FtpTerminalParameters.Password,
				                            MetadataProperties.DisplayName, GT._("Password"),
				                            MetadataProperties.Hint, GT._(""),
				                            MetadataProperties.PropertyGridOrder, 20
				                            );
		
		[ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_FtpHostPropertyMetadata
				= MetadataDefinition.Create(FtpTerminalParameters.Host,
				                            MetadataProperties.DisplayName, GT._("Host"),
				                            MetadataProperties.Hint, GT._(""),
				                            MetadataProperties.PropertyGridOrder, 30
				                            );
		
		[ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_FtpTcpPortPropertyMetadata
				= MetadataDefinition.Create(FtpTerminalParameters.TcpPort,
				                            MetadataProperties.DisplayName, GT._("TCP Port"),
				                            MetadataProperties.Hint, GT._(""),
				                            MetadataProperties.PropertyGridOrder, 40
				                            );
		
		[ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_FtpBinaryTransferPropertyMetadata
				= MetadataDefinition.Create(FtpTerminalParameters.BinaryTransfer,
				                            MetadataProperties.DisplayName, GT._("Binary transfer"),
				                            MetadataProperties.Hint, GT._(""),
				                            MetadataProperties.PropertyGridOrder, 50
				                            );
		
		/// <summary>
		/// Carries an order value like the others but is also hidden individually, so it stays out
		/// of the grid even if the type-level hiding is lifted.
		/// </summary>
		[ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_FtpPathPropertyMetadata
				= MetadataDefinition.Create(FtpTerminalParameters.Path,
				                            MetadataProperties.DisplayName, GT._("Path"),
				                            MetadataProperties.Hint, GT._(""),
				                            MetadataProperties.PropertyGridOrder, 60,
				                            MetadataProperties.HideInPropertyGrid, true
				                            );
	}
	
	/// <summary>
	/// Identifies the FTP terminal protocol; the single shared instance is exposed through Key.
	/// </summary>
	public class FtpTerminalProtocol : Protocol
	{
		[Export(typeof(FtpTerminalProtocol))]
		static object tmp = new object();

		public static readonly Protocol Key = new FtpTerminalProtocol();
		
		/// <summary>
		/// Kind groups this protocol with the other "terminal" protocols; Name is the label "FTP".
		/// </summary>
		public override string Kind
		{
			get { return "terminal"; }
		}

		public override string Name
		{
			get { return "FTP"; }
		}

		/// <summary>
		/// Returns null rather than an empty sequence, so callers must test for null before
		/// enumerating.
		/// </summary>
		public override System.Collections.Generic.IEnumerable<Protocol> SupportedCoProtocols
		{
			get { return null; }
		}
	}
}
