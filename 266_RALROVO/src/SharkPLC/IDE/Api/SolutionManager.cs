using System;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Api
{
    /// <summary>
    /// The API's root over one solution document: its services (communication, history, variables,
    /// types) build and read the solution's items through it and its argument checks.
    /// (written from the services' calls; the class never came.)
    /// </summary>
    public class SolutionManager
    {
        internal AppWrapperContext Context = new AppWrapperContext();

        public Communication Communication { get; private set; }

        public History History { get; private set; }

        public Variables Variables { get; private set; }

        public Types Types { get; private set; }

        public SolutionManager(SolutionDocument solution)
        {
            Context.Factory = Factory.Current;
            Context.SolutionDoc = solution;

            Communication = new Communication(this);
            History = new History(this);
            Variables = new Variables(this);
            Types = new Types(this);
        }

        internal void CheckContext()
        {
            if (Context.Factory == null || Context.SolutionDoc == null)
            {
                throw new InvalidOperationException("No solution");
            }
        }

        public void CheckPlc(Item plc)
        {
            if (!plc.IsItem("controller"))
            {
                throw new ArgumentException("Invalid plc");
            }
        }

        public void CheckProject(Item project)
        {
            if (!project.IsItem("project"))
            {
                throw new ArgumentException("Invalid project");
            }
        }

        /// <summary>
        /// The activity an API call runs its changes in; awaiting it waits for the activity's end.
        /// </summary>
        internal class ApiContext : ActivityContextBase
        {
            public override bool ExtendsLifetime
            {
                get { return true; }
            }

            protected override void DisposeCore()
            {
            }
        }
    }
}
