/*
 * Static helpers for validating HMI text templates. One check confirms that the target platform
 * reports LCD support. Another runs each property validator on a gadget's offset data. A third
 * mirrors a memory validator's results into an observable dictionary and keeps it in step. The
 * last records a result on a menu entry and forwards it to an emitter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using ValidationResult = RALROVO.SharkPLC.IDE.Definitions.Validation.ValidationResult;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
	public static class TextTemplateValidationHelpers
	{
		/// <summary>
		/// This is a lazy iterator, so nothing is checked until the caller enumerates it. It yields
		/// at most one error. For a caps key "k" it reads "k.available" with a default of 0, so a
		/// missing entry or any value other than 1 counts as having no LCD.
		/// </summary>
		public static IEnumerable<ValidationResult> CommonTextTemplateValidation(Item targetDevice, ControllerHwCapabilities caps,
			DeployPlatformRegistration platform)
		{
			string key = DeployPlatformsManager.Current.GetCapsKey(platform.Platform, DeployPlatformsHmiEditor.LCDPlatform);
		
			if (caps.TryGetValue(SH.Format("{0}.available", key), 0) != 1)
			{
				// No LCD support
				yield return ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.NoHmiSupportFromDevice, platform.Platform.Name));
			}
		}

		public static IEnumerable<Tuple<PropertyDefinitionBase, ValidationResult>> GadgetOffsetDataValidation(IHmiTextGadget gadget,
			Func<PropertyDefinitionBase, IEnumerable<HmiOffsetData>> dataGetter,
			Item targetDevice, DeployPlatformRegistration platform)
		{
			// Validators are grouped by property so that dataGetter is called only once per
			// property, however many validators that property has.
			var validations =
				ValidationManager.Current.GetPropertyValidatorsForTarget(gadget, new[] { "RALROVO.SharkPLC.IDE.Definitions.Validation.HmiEditor.OffsetDataTarget" })
					.GroupBy(v => v.PropertyBase);

			foreach (var validation in validations)
			{
				var key = validation.Key;
				var value = dataGetter(key);

				foreach (var validator in validation)
				{
					// Validators that take the whole sequence receive it as is. The others receive
					// only its first element, or null if the getter returned null or an empty
					// sequence.
					yield return Tuple.Create(key,
						validator.ValueType.Equals(typeof(IEnumerable<HmiOffsetData>))
							? validator.Validate(gadget, value, platform, targetDevice)
							: validator.Validate(gadget, value?.FirstOrDefault(), platform, targetDevice)
					);
				}
			}
		}

		public static readonly FactoryPrototypeSetter[] UserRightsValidatorTags =
		{
			new FactoryPrototypeSetter(BaseCommandsImplHmiEditor.IgnoreTextTemplate, true),
			new FactoryPrototypeSetter(BaseCommandsImplHmiBase.OpenUserRightsEditor, true)
		};

		public static FactoryPrototypeSetter[] GroupsEditorValidatorTags =
		{
			new FactoryPrototypeSetter(BaseCommandsImplHmiEditor.IgnoreTextTemplate, true),
			new FactoryPrototypeSetter(BaseCommandsImplHmiBase.OpenGroupsEditor, true)
		};

		/// <summary>
		/// Any results already present when the method is called are copied first, and null values
		/// are skipped. Results that arrive later come through the subscription.
		/// </summary>
		public static IDisposable BuildMemoryValidatorAttachment(ITextTemplateMemoryValidator memoryValidator, ObservableDictionary<string, ValidationResult> validationDictionary)
		{
			foreach (var kvp in memoryValidator.ValidationResults)
			{
				if (kvp.Value != null)
				{
					validationDictionary[kvp.Key] = kvp.Value;
				}
			}

			// The returned handle wraps both the subscription and the memory validator. Disposing
			// it ends the updates and also disposes the validator, so the caller takes ownership
			// of the validator.
			return new IDisposable[]
			{
				memoryValidator.CreateResultsSubscription((key, validationResult) =>
				{
					// A null result means the key no longer has a finding, so the key is removed
					// rather than set to null.
					if (validationResult == null)
					{
						validationDictionary.Remove(key);
					}
					else
					{
						validationDictionary[key] = validationResult;
					}
				}),
				memoryValidator
			}.ToDisposable();
		}

		public static void EmitEntryValidationResult(IValidationResultEmitter output, ValidationResult validationResult, HmiTextMenuEntry entry, PropertyDefinitionBase property = null)
		{
			if (validationResult == null)
			{
				return;
			}

			// Levels at or above Error flag the entry with a build error; warnings
			// flag a warning; lower levels only emit.
			if (validationResult.Level >= ValidationResult.Levels.Warning)
			{
				if (validationResult.Level >= ValidationResult.Levels.Error)
				{
					entry.HasBuildError = true;
				}
				else
				{
					entry.HasBuildWarning = true;
				}
			}

			// The position passed is the entry's index in the template minus one, so an entry
			// whose index is 1 is reported at 0. -1 is passed for the argument that follows it.
			output.EmitValidationResult(validationResult, (Item[])null, entry.GetIndexInTemplate() - 1, -1, property, Array.Empty<FactoryPrototypeSetter>());
		}
	}
}
