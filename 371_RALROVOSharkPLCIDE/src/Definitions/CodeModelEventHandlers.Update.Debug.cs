/*
 * Keeps the breakpoint manager in step with the build and solution lifecycle. Breakpoints are
 * invalidated after a compilation or a deploy finishes, and cleared when the solution closes. All
 * three handlers are subscribed with ThreadOption.UIThread, so the manager is touched only from
 * the UI thread.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Feedback;
using RALROVO.SharkPLC.CodeGenerator;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.COEs;
using RALROVO.SharkPLC.Compiler.COEs.Eni;
using RALROVO.SharkPLC.Compiler.COEs.Rw;
using RALROVO.SharkPLC.Compiler.COEs.S7;
using RALROVO.SharkPLC.Compiler.Frontend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.Configuration.Device;
using RALROVO.SharkPLC.Configuration.EthernetIp;
using RALROVO.SharkPLC.Configuration.Profibus;
using RALROVO.SharkPLC.Configuration.Profinet;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Eni;
using RALROVO.SharkPLC.ExecutableImage.Interface.Bmp;
using RALROVO.SharkPLC.ExecutableImage.Interface.LocalIo;
using RALROVO.SharkPLC.ExecutableImage.Interface.UdpNetwork;
using RALROVO.SharkPLC.IDE.Contracts;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.ControllerModel;
using RALROVO.SharkPLC.IDE.Definitions.Documents;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Attributes;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel.Service;
using RALROVO.SharkPLC.IDE.Scada;
using RALROVO.Core.Diagnostics;
using RALROVO.SharkPLC.CodeGenerator.Reporting;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	internal static class CodeModelEventHandlersDebug
	{
		/// <summary>
		/// A compile can change generated code, so breakpoint state is invalidated afterwards
		/// rather than left pointing at the old image.
		/// </summary>
		[EventSubscription]
		private static readonly IDisposable UpdateAfterCompile = BuildEvents.CompilationFinishedEvent
			.Subscribe(x => BreakpointManager.Current.Invalidate(), ThreadOption.UIThread);

		/// <summary>
		/// Deploying changes what runs on the controller, so breakpoints are invalidated again.
		/// </summary>
		[EventSubscription]
		private static readonly IDisposable UpdateAfterDeploy = BuildEvents.DeployFinishedEvent
			.Subscribe(x => BreakpointManager.Current.Invalidate(), ThreadOption.UIThread);

		/// <summary>
		/// Closing the solution clears breakpoints entirely rather than invalidating them, since
		/// nothing remains to bind them to.
		/// </summary>
		[EventSubscription]
		private static readonly IDisposable VariableModelUpdateAfterSolutionClosed = SolutionEvents.SolutionClosedEvent
			.Subscribe(item => BreakpointManager.Current.Clear(), ThreadOption.UIThread);
	}
}
