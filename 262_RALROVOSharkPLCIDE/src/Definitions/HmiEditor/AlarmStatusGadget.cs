/*
 * Serializable alarm-status text gadget linked to alarm status, acknowledge and reset variables.
 * Its LCD format string is the display name followed by a fixed "##" postfix. The string is
 * rebuilt when the display name or the automated-spaces flag changes, and it can be previewed for
 * a pending change.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using ApplicationModel.Infrastructure.Document;
	using RALROVO.Core.Persistence.Serialization;
	using Definitions.Hmi.Base;

	[SerializationGuid("B4BE74BC-F8A2-4B43-882E-DD8C4063A83E")]
	public class AlarmStatusGadget : LinkedGadgetBase, IAlwaysOpenableTextGadget, IAutomatedSpacesGadget
	{
		/// <summary>
		/// GetLinkProperties returns this same array on every call; it lists the link and its three
		/// variables.
		/// </summary>
		private static readonly PropertyDefinitionBase[] m_LinkProperties =
		{
			HmiTextGadgetProperties.Link,
			HmiTextGadgetProperties.AlarmStatusVariable,
			HmiTextGadgetProperties.AcknowledgeVariable,
			HmiTextGadgetProperties.ResetVariable
		};

		private static readonly IEnumerable<string> FormatForProperties = new[]
		{
			HmiTextGadgetProperties.DisplayNameLcd.Name,
			HmiTextGadgetProperties.AutomatedSpaces.Name
		};

		private const string AlarmStatusGadgetPostfix = "##";

		public override IHmiTextGadgetDefinition GadgetDefinition
		{
			get { return HmiTextGadgetDefinitions.AlarmStatusGadget; }
		}

		public bool AutomatedSpaces
		{
			get { return HmiTextGadgetProperties.AutomatedSpaces.Get(this); }
		}

		public AlarmStatusGadget()
		{

		}

		public override PropertyDefinitionBase[] GetLinkProperties()
		{
			return m_LinkProperties;
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			if (FormatForProperties.Contains(propertyName))
				FormatForLcd = CreateFormatForLcd();
		}

		protected override string CreateFormatForLcd()
		{
			return GenerateFormatFor(HmiTextGadgetProperties.DisplayNameLcd.Get(this), AutomatedSpaces);
		}

		/// <summary>
		/// Null becomes empty, and a space is inserted only for a non-empty name with automated
		/// spaces on, so "Tank" gives "Tank ##".
		/// </summary>
		private static string GenerateFormatFor(string displayName, bool automatedSpaces)
		{
			displayName = displayName ?? "";
			if (automatedSpaces && !string.IsNullOrEmpty(displayName))
				displayName += " ";

			return string.Format("{0}{1}", displayName, AlarmStatusGadgetPostfix);
		}

		/// <summary>
		/// Previews the format for a change not yet applied, taking the changed input from newValue
		/// and the other input from the gadget. Unrelated properties return the current
		/// m_FormatForLcd.
		/// </summary>
		public override string GetUpdatedLcdFormatString(PropertyDefinitionBase prop, object newValue)
		{
			if (prop.Equals(HmiTextGadgetProperties.AutomatedSpaces))
				return GenerateFormatFor(HmiTextGadgetProperties.DisplayNameLcd.Get(this), (bool)newValue);

			if (prop.Equals(HmiTextGadgetProperties.DisplayNameLcd))
				return GenerateFormatFor(newValue as string, AutomatedSpaces);

			return m_FormatForLcd;
		}
	}
}
