using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Resources.Caldelio.Definitions
{
	/// <summary>
	/// No-functioning instance used to ensure assembly is loaded and can be interrogated for resources.
	/// </summary>
	internal class Module : IModule
	{
		/// <summary>
		/// The empty body is intended, since only loading this type matters. NoInlining keeps the
		/// method from being inlined away.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Initialize()
		{}
	}
}
