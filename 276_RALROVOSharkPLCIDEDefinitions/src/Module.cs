/*
 * Module entry point whose Initialize is empty and marked never to be inlined.
 */
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Infrastructure;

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
