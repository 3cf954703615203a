/*
 * Registers a context menu entry that runs SimpleParserCommands.ImportDefinition. The entry is
 * gated by predSPChannel: the selection must be non-empty and every selected item must be a
 * channel whose communication protocol is the simple parser singleton.
 */
using System;
using System.Linq;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Menu;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
  using PropertySelector = Func<object, bool>;

  internal static class MainMenu
  {
    /// <summary>
    /// Compares by reference with the singleton Key.
    /// </summary>
    static PropertySelector m_SimpleParserProtocol = x => ChannelProperties.CommunicationProtocol.Get(x) == Hw.SimpleParserProtocol.Key;
    /// <summary>
    /// Returns false for non-Item objects and items with no parent, then checks the protocol on the
    /// parent.
    /// </summary>
    static PropertySelector m_SimpleParserProtocolDevice = x =>
    {
      var i = x as Item;
      return i != null && i.Parent != null && ChannelProperties.CommunicationProtocol.Get(i.Parent) == Hw.SimpleParserProtocol.Key;
    };

    static MenuEnumerablePredicate predSPChannel = PredicateSources.Contexts.NotEmpty() & PredicateSources.Contexts.All(IsItem.Channel) & PredicateSources.Contexts.All(m_SimpleParserProtocol);
    static MenuEnumerablePredicate predSPDevice = PredicateSources.Contexts.NotEmpty() & PredicateSources.Contexts.All(IsItem.Device) & PredicateSources.Contexts.All(m_SimpleParserProtocolDevice);

    /// <summary>
    /// Its label goes through GT._ so it can be translated.
    /// </summary>
    [Menu(MenuType = MenuType.Context)]
    private static readonly MenuPartDefinition m_Context_ImportDefinitionMenuItem =
      MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "Simple Parser Import Device Definition"),

      SimpleParserCommands.ImportDefinition, GT._("Import Device Definition"), predSPChannel);



  }
}
