using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Persistence.Xml;

namespace RALROVO.SharkPLC.IDE.Definitions
{

    // Defines by convention a class that is instantiated when the containing assembly is loaded. This smooths the initial start-up experience,
    // but can also trigger errors if exceptions are thrown by the Initialize method. The holistic effect is that these issues manifest as
    // unexplained errors when loading the application, and as such this class should only be used for essential module initialization. If
    // possible, being lazy and deferring initialization until it is first needed may be the best option.

    internal class Module : IModule
    {


        /// <summary>
        /// NoInlining keeps Initialize as its own stack frame, so a failure while filling the
        /// id-to-type table shows up under this method. Anything that resolves object ids through
        /// that table depends on this call having run first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            // Populate ids -> type table
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
        }


    }

}
