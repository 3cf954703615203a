using System.Collections.Generic;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    /// Written from its one caller (AddressViewCommands): the routed command of a given
    /// name, made once per name (the name must stay unique).
    /// </summary>
    static class CommandProvider
    {
        private static readonly Dictionary<string, RoutedCommand> s_Commands = new Dictionary<string, RoutedCommand>();

        public static RoutedCommand GetCommand(string name)
        {
            lock (s_Commands)
            {
                RoutedCommand command;
                if (!s_Commands.TryGetValue(name, out command))
                    s_Commands.Add(name, command = new RoutedCommand(name, typeof(AddressViewCommands)));
                return command;
            }
        }
    }
}
