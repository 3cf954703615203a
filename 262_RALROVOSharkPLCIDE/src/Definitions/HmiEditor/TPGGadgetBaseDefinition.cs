/*
 * Abstract base from which the Int and Real TPG definitions derive. It adds nothing to
 * LinkedGadgetBaseDefinition except a protected constructor.
 */
using System.Xml.Serialization;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.BuildEngine;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using System.Windows.Threading;
using RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    public abstract class TPGGadgetBaseDefinition : LinkedGadgetBaseDefinition
    {
        /// <summary>
        /// Protected, so this class can only be instantiated through a derived definition.
        /// </summary>
        protected TPGGadgetBaseDefinition()
        { }
   }
}
