/*
 * Keeps the IsDeleted flag of HMI graphic template documents in step with the solution: the
 * item-added subscription clears it and the item-removed subscription sets it. Both handlers run
 * on a background thread and only receive items of type "hmi_graphic_template". Documents that are
 * not IHmiTemplate are left untouched.
 */
using System;
using System.Collections.Concurrent;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Nt;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	static class HmiGraphicTemplateManagerSubscriptions
	{
		[EventSubscription]
		private static readonly IDisposable HmiTemplateManagerOnItemAdded = SolutionEvents.ItemAddedEvent.Subscribe(item =>
		{
			var hmiTemplate = item.GetDocument() as IHmiTemplate;
			if (hmiTemplate != null)
				hmiTemplate.IsDeleted = false;
		}, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, item => item.IsItem<Item>("hmi_graphic_template"));

		[EventSubscription]
		private static readonly IDisposable HmiTemplateManagerOnItemRemoved = SolutionEvents.ItemRemovedEvent.Subscribe(item =>
		{
			var hmiTemplate = item.GetDocument() as IHmiTemplate;
			if (hmiTemplate != null)
				hmiTemplate.IsDeleted = true;
		}, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, item => item.IsItem<Item>("hmi_graphic_template"));
	}
}
