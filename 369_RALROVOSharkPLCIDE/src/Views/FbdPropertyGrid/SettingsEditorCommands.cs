/*
 * Declares four shared routed commands for adding and removing dynamic inputs and outputs in the
 * settings editor; views handle them through command bindings, and each is identified by its
 * unique name and owner type.
 */
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Views.FbdPropertyGrid
{
    public static class SettingsEditorCommands
    {
        /// <summary>
        /// Static readonly, so every binding and command source refers to the same instance.
        /// </summary>
        public static readonly RoutedCommand AddDynamicInput = 
                new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.SettingsEditorCommands.AddDynamicInput", typeof(SettingsEditorCommands));
        public static readonly RoutedCommand AddDynamicOutput = 
                new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.SettingsEditorCommands.AddDynamicOutput", typeof(SettingsEditorCommands));
        public static readonly RoutedCommand RemoveDynamicInput = 
                new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.SettingsEditorCommands.RemoveDynamicInput", typeof(SettingsEditorCommands));
        public static readonly RoutedCommand RemoveDynamicOutput = 
                new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.SettingsEditorCommands.RemoveDynamicOutput", typeof(SettingsEditorCommands));
    }
}
