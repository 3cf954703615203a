using System.Collections.Generic;
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Kbus.Resources;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.ExecutableImage.Kbus;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence;
using System.Windows.Input;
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

    public override IEnumerable<Protocol> SupportedCoProtocols =>
      m_SupportedCoProtocols ?? (m_SupportedCoProtocols = new Protocol[] { KbusProtocol.Key });

    /// <summary>
    /// Only KbusProtocol can run on top of this link. This field is filled on first access, after
    /// both protocols' static setup has completed.
    /// </summary>
    private Protocol[] m_SupportedCoProtocols = null;

    /// <summary>
    /// A shared singleton. Other code reads Key.Name and uses it as a co-protocol entry.
    /// </summary>
    public static readonly Protocol Key = new KbusLinkProtocol();
  }
}
