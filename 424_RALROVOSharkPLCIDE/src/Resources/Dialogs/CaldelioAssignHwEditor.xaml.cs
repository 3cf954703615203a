using System.Windows;
using System.Windows.Controls;
using RALROVO.Core.Utility;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace Resources.Dialogs
    {
        /// <summary>
        /// Логика взаимодействия для CaldelioAssignHwEditor.xaml
        /// </summary>
        public partial class CaldelioAssignHwEditor : ResourceDictionary
        {
        }
    }
