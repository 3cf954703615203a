/*
 * Serializable alarm-point text gadget that links to an alarm point state variable and keeps an
 * LCD format string made of its display name plus a fixed "##" postfix. A change to the display
 * name or the automated-spaces flag rebuilds that string, and GetUpdatedLcdFormatString previews
 * the string a pending change would produce. After deserialization, a deferred link whose state
 * variable is still null starts a background step. That step waits for the references manager to
 * update and then fills the variable with its default value on the UI context.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using ApplicationModel.Infrastructure;
	using ApplicationModel.Infrastructure.Document;
	using RALROVO.Core.Extensions;
	using RALROVO.Core.Persistence.Serialization;
	using Definitions.Events;
	using Definitions.Hmi.Base;
	using ApplicationModel.Definitions.Events;

	[SerializationGuid("37A45C7A-77F4-4105-A492-B417C4745997")]
	public class AlarmPointGadget : LinkedGadgetBase, IAlwaysOpenableTextGadget, IAutomatedSpacesGadget
	{
		/// <summary>
		/// GetLinkProperties returns this same array on every call; it lists the link and the alarm
		/// point state variable.
		/// </summary>
		private static readonly PropertyDefinitionBase[] m_LinkProperties =
		{
			HmiTextGadgetProperties.Link,
			HmiTextGadgetProperties.AlarmPointStateVariable
		};

		private static readonly IEnumerable<string> FormatForProperties = new[]
		{
			HmiTextGadgetProperties.DisplayNameLcd.Name,
			HmiTextGadgetProperties.AutomatedSpaces.Name
		};

		private const string AlarmPointGadgetPostfix = "##";

		public override IHmiTextGadgetDefinition GadgetDefinition
		{
			get { return HmiTextGadgetDefinitions.AlarmPointGadget; }
		}

		public bool AutomatedSpaces
		{
			get { return HmiTextGadgetProperties.AutomatedSpaces.Get(this); }
		}

		public AlarmPointGadget()
		{

		}

		public override PropertyDefinitionBase[] GetLinkProperties()
		{
			return m_LinkProperties;
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			// Base handling runs first, and only a display name or automated-spaces change
			// recomputes FormatForLcd.
			if (FormatForProperties.Contains(propertyName))
				FormatForLcd = CreateFormatForLcd();
		}

		protected override string CreateFormatForLcd()
		{
			return GenerateFormatFor(HmiTextGadgetProperties.DisplayNameLcd.Get(this), AutomatedSpaces);
		}

		/// <summary>
		/// A null name counts as empty, and the space is added only when a name exists. For
		/// example, "Pump" with spaces gives "Pump ##" and without gives "Pump##", while an empty
		/// name gives "##" either way.
		/// </summary>
		private static string GenerateFormatFor(string displayName, bool automatedSpaces)
		{
			displayName = displayName ?? "";
			if (automatedSpaces && !string.IsNullOrEmpty(displayName))
				displayName += " ";

			return string.Format("{0}{1}", displayName, AlarmPointGadgetPostfix);
		}

		/// <summary>
		/// Builds the format as if prop already held newValue and reads the other input from the
		/// current state. Any other property returns the stored format unchanged.
		/// </summary>
		public override string GetUpdatedLcdFormatString(PropertyDefinitionBase prop, object newValue)
		{
			if (prop.Equals(HmiTextGadgetProperties.AutomatedSpaces))
				return GenerateFormatFor(HmiTextGadgetProperties.DisplayNameLcd.Get(this), (bool)newValue);

			if (prop.Equals(HmiTextGadgetProperties.DisplayNameLcd))
				return GenerateFormatFor(newValue as string, AutomatedSpaces);

			return m_FormatForLcd;
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);

			// OnResolvedReferenceUpdateAsync is started but not awaited, so ReadFrom returns
			// before the state variable is filled.
			var link = HmiTextGadgetProperties.Link.Get(this) as IHmiDeferredLink;
			if (link != null && HmiTextGadgetProperties.AlarmPointStateVariable.Get(this) == null)
				OnResolvedReferenceUpdateAsync();
		}

		/// <summary>
		/// Updates the value when resolving previously non existing reference
		/// </summary>
		private async Task OnResolvedReferenceUpdateAsync()
		{
			// Resumes only after the references manager signals an update.
			await ApplicationEvents.ReferencesManagerUpdatedEvent.WaitOneAsync();

			// Undo/redo is suppressed for this gadget's state variable key while the default value
			// is fetched and assigned through the UI context.
			using (new SuppressUndoRedoContext(HmiTextGadgetProperties.AlarmPointStateVariable.GetPropertyKey(this)))
			{
				GlobalContext.UIContext.SendInContext(_ =>
				{
					object value;
					HmiGadgetManager.Current.TryGetDefaultValueForProperty(HmiTextGadgetProperties.AlarmPointStateVariable, this, out value, true);
					HmiTextGadgetProperties.AlarmPointStateVariable.Set(this, value);
				});
			}
		}
	}
}
