/*
 * Models the text setter gadget, which shows a fixed LCD label and keeps its cached LCD format
 * string in step with its properties. A change to DisplayNameLcd or AutomatedSpaces reaches
 * OnPropertyChanged, which rebuilds FormatForLcd through CreateFormatForLcd.
 * GetUpdatedLcdFormatString works out the format a pending change would produce without applying
 * it. Both paths build the string with GenerateFormatFor, so the preview and the stored value
 * match.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.Compiler.STLib;


namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.Gadgets.One
{
    [SerializationGuid("AC46EE76-8836-4951-863F-7D2D32EDB024")]
    public class TextSetterGadget : LinkedGadgetBase, IAutomatedSpacesGadget
    {
        public override IHmiTextGadgetDefinition GadgetDefinition
        {
            get
            {
                return HmiTextGadgetDefinitions.TextSetterGadget;
            }
        }

        public bool AutomatedSpaces
        {
            get
            {
                // The name is fully qualified because the empty HmiTextGadgetProperties class in
                // this namespace would otherwise hide the class that owns the property
                // definitions.
                return RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiTextGadgetProperties.AutomatedSpaces.Get(this);
            }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Changes to other properties leave the cached format as it is.
            if(FormatForProperties.Contains(propertyName))
            {
                FormatForLcd = CreateFormatForLcd();
            }
        }

        protected override string CreateFormatForLcd()
        {
            return GenerateFormatFor(RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiTextGadgetProperties.DisplayNameLcd.Get(this), AutomatedSpaces);
        }

        private static string GenerateFormatFor(string displayName, bool automatedSpaces)
        {
            displayName = displayName ?? "";
            // One space is appended only when spaces are on and the name is non-empty: "Speed"
            // becomes "Speed ", while null or "" stays "".
            if(automatedSpaces && !string.IsNullOrEmpty(displayName))
                displayName += " ";

            return displayName;
        }

        public override string GetUpdatedLcdFormatString(PropertyDefinitionBase prop, object newValue)
        {
            if(FormatForProperties.Contains(prop.Name))
            {
                // The property being edited uses its new value and the other property keeps its
                // current one; a new value that is not a string becomes null and then an empty
                // name.
                string displayNameLcd = prop.Equals(RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiTextGadgetProperties.DisplayNameLcd) ? newValue as string : RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiTextGadgetProperties.DisplayNameLcd.Get(this);
                bool automatedSpaces = prop.Equals(RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiTextGadgetProperties.AutomatedSpaces) ? (bool)newValue : AutomatedSpaces;

                return GenerateFormatFor(displayNameLcd, automatedSpaces);
            }
            else
            {
                // Properties outside FormatForProperties cannot change the format, so the current
                // cached string is returned.
                return this.m_FormatForLcd;
            }
        }        

        /// <summary>
        /// Names of the properties that feed the LCD format; both change checks look them up here.
        /// </summary>
        private static readonly IEnumerable<string> FormatForProperties =
            new[]
                {
                    RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiTextGadgetProperties.DisplayNameLcd.Name,
                    RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiTextGadgetProperties.AutomatedSpaces.Name
                };

    }
}
