/*
 * Opens devices whose commissioning template resolves to an HmiGraphicTemplate in an
 * HmiGraphicTemplateEditorView, as an exported IDeviceEditorFactory. CreateSensitivity signals
 * when the device's template assignment or that template's IsDeleted changes. GetIdentityKey gives
 * the template's ItemId while it resolves and is not deleted, and null otherwise. CreateView
 * resolves the reference when needed and throws when there is no template or it does not resolve
 * to an HmiGraphicTemplate.
 */
using System;
using System.ComponentModel.Composition;

using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.DeviceEditorFactory;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Views;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.DeviceEditorFactory
{
	[Export(typeof(IDeviceEditorFactory))]
	[DeviceEditorFactory(20, "HmiGraphicTemplateEditorView")]
	public sealed class DeviceHmiGraphicTemplateEditorFactory
			: IDeviceEditorFactory
	{
		public IDisposable CreateSensitivity(
			Item device,
			Action onConditionsChanged)
		{
			// The first lambda subscribes to the device's template property and the second reads
			// the current template document. The third subscribes to that document's IsDeleted, or
			// returns null when there is no template document.
			return new DependentSubscription<HmiGraphicTemplate>(
				callback =>
					device.AddPropertyChangedHandler(
						_ => callback(),
						DevicePrototypePropertiesHmi.CommissioningTemplate.Name),

				() => device.Get(
						DevicePrototypePropertiesHmi.CommissioningTemplate)
						?.Element
						?.GetDocument() as HmiGraphicTemplate,

				(inner, callback) =>
					inner is null ?

					null :

					inner.AddPropertyChangedHandler(
						_ => callback(),
						nameof(inner.IsDeleted)),

				onConditionsChanged);
		}

		public IEditorView CreateView(
			Item device)
		{
			var template = device.Get(
				DevicePrototypePropertiesHmi.CommissioningTemplate);

			if (template is null)
			{
				throw new ArgumentException(
					$"Device '{device.GetName()}' has no assigned template!",
					nameof(device));
			}

			// An unresolved reference is updated before Element is read, so a template that is not
			// yet resolved can still produce its document.
			if (!template.IsResolved)
			{
				ReferencesManager.UpdateSpecific<ItemReference, WeakReferenceKey<Item>>(new[] { template });
			}

			var resolvedTemplate = template.Element?.GetDocument() as HmiGraphicTemplate;

			// Reached when the reference still has no element or points to a document that is not
			// an HmiGraphicTemplate.
			if (resolvedTemplate is null)
			{
				throw new Exception($"Failed to resolve template: '{template}' for device '{device.GetName()}'");
			}

			return new HmiGraphicTemplateEditorView(device, resolvedTemplate);
		}

		public object GetIdentityKey(
			Item device)
		{
			var template = device.Get(DevicePrototypePropertiesHmi.CommissioningTemplate);

			// The property pattern also fails on null, so a missing, unresolved or deleted
			// template yields null.
			if (template?.Element?.GetDocument() as HmiGraphicTemplate is { IsDeleted: false })
			{
				return template.ItemId;
			}

			return null;
		}
	}
}
