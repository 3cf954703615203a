using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt;
using RALROVO.SharkPLC.ImageParser;
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    //[Comments: MQTT parser editor commands]
    /// <summary>
    /// Commands of the MQTT parser editor.
    /// </summary>
    public static class MqttParserEditorCommands
    {
        /// <summary>
        /// A command of adding to a collection of simple key names and pairs.
        /// </summary>
        [Export]
        public static readonly RoutedCommand AddSimpleKey = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.MqttParserEditorCommands.AddSimpleKey", typeof(MqttParserEditorCommands));

        /// <summary>
        /// A command of removing from a collection of simple key names and pairs.
        /// </summary>
        [Export]
        public static readonly RoutedCommand RemoveSimpleKey = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.MqttParserEditorCommands.RemoveSimpleKey", typeof(MqttParserEditorCommands));

        /// <summary>
        /// A command of adding to a collection of key patterns containing a parser and its formatter.
        /// </summary>
        [Export]
        public static readonly RoutedCommand AddStringPattern = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.MqttParserEditorCommands.AddStringPattern", typeof(MqttParserEditorCommands));

        /// <summary>
        /// A command of removing from a collection of key patterns containing a parser and its formatter.
        /// </summary>
        [Export]
        public static readonly RoutedCommand RemoveStringPattern = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.MqttParserEditorCommands.RemoveStringPattern", typeof(MqttParserEditorCommands));

        /// <summary>
        /// A command of linking already created datapoint to the mqtt parser.
        /// </summary>
        [Export]
        public static readonly RoutedCommand LinkDatapoint = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.MqttParserEditorCommands.LinkDataPoint", typeof(MqttParserEditorCommands));

        /// <summary>
        /// A command of creating new datapoints to the mqtt parser.
        /// </summary>
        [Export]
        public static readonly RoutedCommand AddDataPoint = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.MqttParserEditorCommands.AddDataPoint", typeof(MqttParserEditorCommands));

        /// <summary>
        /// A command of committing datapoint type to dp.
        /// </summary>
        [Export]
        public static readonly RoutedCommand CommitType = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.MqttParserEditorCommands.CommitType",typeof(MqttParserEditorCommands));
    }
}
