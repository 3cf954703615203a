using System;
using RALROVO.ApplicationModel.Definitions;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    /// <summary>
    /// The root item of a solution (written from its callers in 419): type id
    /// "solution", saved to and loaded from the solution file, holding the document context (undo,
    /// change log) its items share.
    /// </summary>
    public class SolutionDocument : Item, IDocumentContextAware, IDisposable
    {
        public const string SolutionTypeId = "solution";

        public SolutionDocument()
            : this(SolutionTypeId)
        {
        }

        public SolutionDocument(string typeid)
            : base(typeid)
        {
            Context = new SolutionDocumentContext();
        }

        public IDocumentContext Context { get; private set; }

        /// <summary>A new solution of the given name, saved to the given solution file path.</summary>
        public static SolutionDocument Create(string name, string path)
        {
            var solution = new SolutionDocument();
            BaseProperties.NameProperty.Set(solution, name);
            BaseProperties.DefinitionStreamPathProperty.Set(solution, path);
            return solution;
        }

        /// <summary>Closing the solution drops its undo history.</summary>
        public void Dispose()
        {
            var context = Context as SolutionDocumentContext;
            if (context != null)
                context.AllowUndo = false;
        }
    }
}
