/*
 * Registers an IModule whose Initialize does nothing and is never inlined.
 */
using RALROVO.ApplicationModel.Infrastructure;
using System.Runtime.CompilerServices;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal class Module : IModule
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
        }
    }
}
