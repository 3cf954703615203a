/*
 * When a deploy starts, the handler runs on the UI thread and asks the composition container for
 * every IToolView export; the static field keeps the subscription alive.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using Microsoft.Practices.Composite.Presentation.Events;
using System;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.Compiler;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	static class BuildDeployEventHandlers
	{
		[EventSubscription]
		public static readonly IDisposable ActivateOutputOnDeployStarted = BuildEvents.DeployStartedEvent.Subscribe(x =>
			{
				GlobalContext.Container.GetExportedValues<IToolView>();
			}, ThreadOption.UIThread);
	}
}
