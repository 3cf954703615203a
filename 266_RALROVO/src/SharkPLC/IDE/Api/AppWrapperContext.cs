using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Data;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Shell;
using RALROVO.Core.Extensions;
using RALROVO.Core.Types;
using RALROVO.Images.IO;
using RALROVO.Serial;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.FBD;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.BuildEngine;
using RALROVO.SharkPLC.IDE.FbdEditor;
using RALROVO.SharkPLC.IDE.HistoryEngine;
using RALROVO.SharkPLC.IDE.HwTools;
using RALROVO.SharkPLC.IDE.Solution;
using RALROVO.SharkPLC.SimpleMode;
using RALROVO.SharkPLC.Upgrade;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using CommonServiceLocator;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using App = RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Api
{
    /// <summary>
    /// Holds the current solution document with its deployment and default configuration items.
    /// </summary>
    class AppWrapperContext
    {
        /// <summary>
        /// All fields start null and stay null until assigned, so readers must check before use.
        /// </summary>
        internal Factory Factory = null;
        internal SolutionDocument SolutionDoc = null;
        internal Item Deploy = null;
        internal Item DefaultConfiguration = null;
    }
}
