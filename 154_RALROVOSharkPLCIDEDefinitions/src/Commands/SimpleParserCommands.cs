/*
 * Declares four routed commands for the simple parser: add, delete, apply profile and import
 * definition. Each is a static read-only instance exported through composition so other parts can
 * import it. The string passed to each constructor names the command, and the type passed with it
 * becomes its owner type.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands {

    static class SimpleParserCommands {

        [Export]
        public static readonly RoutedCommand AddCommand = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.SimpleParserProtocol.AddCommand", typeof(SolutionItemCommands));
  
        [Export]
        public static readonly RoutedCommand DelCommand = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.SimpleParserProtocol.DelCommand", typeof(SolutionItemCommands));
        
        [Export]
        public static readonly RoutedCommand ApplyProfileCommand = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.SimpleParserProtocol.ApplyProfileCommand", typeof(SolutionItemCommands));

        [Export]
        public static readonly RoutedCommand ImportDefinition = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.SimpleParser.ImportDefinition", typeof(SimpleParserCommands));

    }
}
