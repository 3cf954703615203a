/*
 * Holds shared references for the IDE's API layer: a factory, the solution document and two items.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Solution;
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
    class AppWrapperContext
    {
        /// <summary>
        /// These internal, mutable fields start as null, so any code in the assembly may replace
        /// them and readers must check for null before use.
        /// </summary>
        internal Factory Factory = null;
        internal SolutionDocument SolutionDoc = null;
        internal Item Deploy = null;
        internal Item DefaultConfiguration = null;
    }
}
