/*
 * Abstract base for terminal parameter sets that MEF exports together with its subclasses; each
 * subclass builds new instances of itself through Create, and DummyTerminalParameters is the
 * minimal case.
 */
using System.ComponentModel.Composition;


using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    [InheritedExport(typeof(TerminalParameters))]
    public abstract class TerminalParameters : Parameters
    {
        /// <summary>
        /// Creates specific instance of TerminalParameters's descendant.
        /// NOTE This is the factory method
        /// </summary>
        public abstract TerminalParameters Create();

        public string TypeId { get; private set; }

        /// <summary>
        /// Subclasses using this constructor, DummyTerminalParameters among them, get the TypeId
        /// "TerminalParameters"; the other constructor lets a subclass choose its own.
        /// </summary>
        public TerminalParameters()
        {
            TypeId = "TerminalParameters";
        }

        public TerminalParameters(string typeId)
        {
            TypeId = typeId;
        }
    }

    public class DummyTerminalParameters : TerminalParameters
    {
        public override TerminalParameters Create()
        {
            return new DummyTerminalParameters();
        }
    }

}
