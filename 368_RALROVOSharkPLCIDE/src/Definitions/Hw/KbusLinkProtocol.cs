using System.Collections.Generic;
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Snmp;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Kbus.Resources;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Views;
using RALROVO.SharkPLC.IDE.Definitions.DestinationModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.ExecutableImage.Kbus;
using RALROVO.ApplicationModel.Definitions.Documents.Section;
using RALROVO.ApplicationModel.Definitions.Documents.Schematic;
using RALROVO.ApplicationModel.Infrastructure.Definitions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.MetaData.Text;
using RALROVO.ApplicationModel.Tasks;
using RALROVO.Core.Aux;
using RALROVO.Core.Diagnostic.Exceptions;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Lib;
using RALROVO.Core.Persistence;
using RALROVO.Core.Text;
using System.Windows.Input;
using RALROVO.SharkPLC.IDE.BuildEngine.Debugging;
using RALROVO.ApplicationModel.Definitions.NetworkMonitor;
using RALROVO.ApplicationModel.Infrastructure.Elements;
using RALROVO.ApplicationModel.Definitions.Icons.Solution;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
  /// <summary>
  /// The link-level protocol of a channel. KbusChannelIdGenerator compares against the Name string,
  /// so renaming it breaks recognition of existing channels.
  /// </summary>
  public class KbusLinkProtocol : Protocol
  {
    /// <summary>
    /// The Kind separates link protocols from the co-protocols listed below.
    /// </summary>
    public override string Kind => "link";

    public override string Name { get { return "KBUSLink"; } }

    public override IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols;

    /// <summary>
    /// Only KbusProtocol can run on top of this link. This field is initialised before Key, since
    /// instance field initialisers run inside the constructor called by Key's initialiser.
    /// </summary>
    private Protocol[] m_SupportedCoProtocols = new Protocol[] { KbusProtocol.Key };

    /// <summary>
    /// A shared singleton. Other code reads Key.Name and uses it as a co-protocol entry.
    /// </summary>
    public static readonly Protocol Key = new KbusLinkProtocol();
  }
}
