using System;
using System.Linq;

namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// Describes all possible project's running stats (which are all mutually exclusive - i.e. only one item at any point possible).
	/// </summary>
	[Flags]
	public enum ProjectStatus
	{
		/// <summary>
		/// No "local" evaluation is in progress; the project is stopped - nothing is executed.
		///
		/// The <see cref="Data.Project"/> is in the <em>Stop</em> state.
		/// </summary>
		Stopped = 0x0,

		/// <summary>
		/// The project is active, evaluating locally and aonlav 'final'.
		///
		/// Either the <see cref="Data.Project"/> was in the <em>Start</em> state or, if the <see cref="Data.Project"/> is in the <em>Freeze</em> state, the project has just been temporarily started by the client.
		/// </summary>
		LocalRun = 0x1,

		/// <summary>
		/// The project is in the process of <em>Running</em> mode transition.
		/// </summary>
		Starting = 0x100,

		/// <summary>
		/// The project is in the process of <em>Stopping</em> or <em>Freezing</em> mode transition.
		/// </summary>
		Stopping = 0x200,

		/// <summary>
		/// The project has been started or is going to be started soon and can accept synchronized input values from the originator.
		/// </summary>
		AcceptingNewData = 0x400,

		/// <summary>
		/// The project has been started, is in the process of starting or is in the process of <em>Running</em> mode transition. However, it was not possible to re/start at least one Datapoint or another RALROVO Project component.
		///
		/// The <see cref="Data.Project"/> may be in the <em>Start</em> or <em>Freeze</em> state - depending on whether the project was just <em>started</em> or temporarily just <em>activated</em>.
		/// </summary>
		Error = 0x8000,

		/// <summary>
		/// Project not running, it has not been stopped regularly because a Datapoint's method <c>Stop</c> threw an exception.
		/// </summary>
		Warning = 0x4000
	}
}
