/*
 * These gadget classes build the LCD format string for HMI text gadgets and keep it in step with
 * their settings. Each class keeps a static list of the property names that shape the layout.
 * OnPropertyChanged rebuilds FormatForLcd through CreateFormatForLcd when one of those properties
 * changes. GetUpdatedLcdFormatString computes the string the gadget would have if one property
 * took a new value, without storing it. Analog gadgets join the display name, formatting string
 * and unit, while Boolean and digital gadgets append a run of '#' as wide as their longest
 * possible text; GetPreviewExportString puts the linked variable's initial value into that layout,
 * or falls back to FormatForLcd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.HmiEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// HMI Gadget used to display the value of any variable on the LCD screen.
    /// </summary>
    [SerializationGuidAttribute("D5ABA8E5-8D02-40F4-90BB-1AE2ECBEB56C")]
    public class AnalogIndicatorGadget : LinkedGadgetBase, IAutomatedSpacesGadget
    {
        #region Fields

        /// <summary>
        /// Names of the properties that feed the LCD format string. OnPropertyChanged and
        /// GetUpdatedLcdFormatString both match against these names, so a layout property left out
        /// of this list never triggers a rebuild.
        /// </summary>
        private static readonly IEnumerable<string> FormatForProperties =
            new[]
            {
                HmiTextGadgetProperties.DisplayNameLcd.Name,
                HmiTextGadgetProperties.FormattingString.Name,
                HmiTextGadgetProperties.Unit.Name,
                HmiTextGadgetProperties.AutomatedSpaces.Name
            };

        #endregion

        #region Constructors

        public AnalogIndicatorGadget()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read from the gadget's property store on each access, so it reflects the current setting
        /// rather than a cached copy.
        /// </summary>
        public bool AutomatedSpaces => HmiTextGadgetProperties.AutomatedSpaces.Get(this);

        #endregion

        #region Methods

        /// <summary>
        /// Base handling runs first. The format string is rebuilt only for names in
        /// FormatForProperties, and any other property change leaves FormatForLcd as it was.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (FormatForProperties.Contains(propertyName))
                FormatForLcd = CreateFormatForLcd();
        }

        /// <summary>
        /// Builds the format from the gadget's current display name, formatting string, unit and
        /// spacing flag.
        /// </summary>
        protected override string CreateFormatForLcd()
        {
            return GenerateFormatFor(HmiTextGadgetProperties.DisplayNameLcd.Get(this), HmiTextGadgetProperties.FormattingString.Get(this), HmiTextGadgetProperties.Unit.Get(this),
                                     AutomatedSpaces);
        }

        /// <summary>
        /// Joins the display name, formatting string and unit, with null treated as empty. With
        /// automated spaces on, "Temp", "##.#" and "C" give "Temp ##.# C"; with it off they give
        /// "Temp##.#C".
        /// </summary>
        private static string GenerateFormatFor(string displayName, string formattingString, string unit, bool automatedSpaces)
        {
            displayName = displayName ?? "";
            formattingString = formattingString ?? "";
            unit = unit ?? "";

            // With neither a formatting string nor a unit there is no value part, so the bare name
            // is returned with no trailing space, even when automated spaces are on.
            if (string.IsNullOrEmpty(unit) && string.IsNullOrEmpty(formattingString))
                return displayName;

            // The space after the name is added only when a name exists, so an empty name leaves
            // no leading blank.
            if (automatedSpaces && !string.IsNullOrEmpty(displayName))
                displayName += " ";

            displayName += formattingString;

            // The second space needs both a format and a unit. For example, "Temp", an empty
            // format and "C" give "Temp C" with a single space.
            if (automatedSpaces && !string.IsNullOrEmpty(formattingString) && !string.IsNullOrEmpty(unit))
                displayName += " ";

            displayName += unit;

            return displayName;
        }

        /// <summary>
        /// Returns the format as it would be if prop took newValue, and leaves the gadget
        /// unchanged. Only the matching property is replaced and the rest are read from the gadget.
        /// A string property given a non-string value becomes null and then empty. An
        /// AutomatedSpaces value must be a boxed bool, or the cast throws.
        /// </summary>
        public override string GetUpdatedLcdFormatString(PropertyDefinitionBase prop, object newValue)
        {
            if (FormatForProperties.Contains(prop.Name))
            {
                var displayName = prop.Equals(HmiTextGadgetProperties.DisplayNameLcd) ? newValue as string : HmiTextGadgetProperties.DisplayNameLcd.Get(this);
                var formattingString = prop.Equals(HmiTextGadgetProperties.FormattingString) ? newValue as string : HmiTextGadgetProperties.FormattingString.Get(this);
                var unit = prop.Equals(HmiTextGadgetProperties.Unit) ? newValue as string : HmiTextGadgetProperties.Unit.Get(this);
                var automatedSpaces = prop.Equals(HmiTextGadgetProperties.AutomatedSpaces) ? (bool)newValue : AutomatedSpaces;

                return GenerateFormatFor(displayName, formattingString, unit, automatedSpaces);
            }

            // Properties that do not affect the layout get back the stored format string
            // unchanged.
            return m_FormatForLcd;
        }

        /// <summary>
        /// Builds the preview with the linked variable's initial value in place of the placeholder.
        /// A Variable gives its InitialValue as text, and a VariableModel gives its instance
        /// initial value.
        /// </summary>
        public override string GetPreviewExportString()
        {
            var initialValue = "";
            var link = Link?.TargetObject;

            if (link is Variable)
                initialValue = ((Variable)link).InitialValue?.ToString();

            if (link is VariableModel)
                initialValue = ((VariableModel)link).GetInstanceInitialValue();


            // With no link or an empty initial value, the plain format string with its
            // placeholders is used instead.
            if (link != null && !string.IsNullOrEmpty(initialValue))
            {
                var format = HmiTextGadgetProperties.FormattingString.Get(this);
                // The formatted value is passed as the new FormattingString, so the name, unit and
                // spacing rules of GenerateFormatFor still apply. For example, name "Temp" and
                // unit "C" with spaces on give "Temp " + formatted value + " C".
                var formattedValue = HmiTextTemplatePreviewGenerator.ApplyFormatString(format, initialValue);

                return GetUpdatedLcdFormatString(HmiTextGadgetProperties.FormattingString, formattedValue);
            }

            return FormatForLcd;
        }

        #endregion

        /// <summary>
        /// Ties this gadget to its entry in HmiTextGadgetDefinitions.
        /// </summary>
        public override IHmiTextGadgetDefinition GadgetDefinition => HmiTextGadgetDefinitions.AnalogIndicatorGadget;
    }


    #region --- Text Gadgets ---

    /// <summary>
    /// HMI Gadget used to let the user change the value of any variable on the LCD screen.
    /// </summary>
    [SerializationGuidAttribute("FC393BFD-A3F3-4FD6-A79B-76CB90421A10")]
    public class AnalogSetterGadget : LinkedGadgetBase, IAlwaysOpenableTextGadget, IAutomatedSpacesGadget
    {
        #region Fields

        /// <summary>
        /// Uses the same layout properties as the analog indicator. The name checks in
        /// OnPropertyChanged and GetUpdatedLcdFormatString depend on this list.
        /// </summary>
        private static readonly IEnumerable<string> FormatForProperties =
            new[]
                {
                    HmiTextGadgetProperties.DisplayNameLcd.Name,
                    HmiTextGadgetProperties.FormattingString.Name,
                    HmiTextGadgetProperties.Unit.Name,
                    HmiTextGadgetProperties.AutomatedSpaces.Name
                };

        #endregion

        #region Constructors

        public AnalogSetterGadget()
        {
        }

        #endregion
        
        #region Properties

        public bool AutomatedSpaces => HmiTextGadgetProperties.AutomatedSpaces.Get(this);

        #endregion

        #region Methods
     
        /// <summary>
        /// Rebuilds FormatForLcd after the base handling, and only when one of the layout
        /// properties changed.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (FormatForProperties.Contains(propertyName))
                FormatForLcd = CreateFormatForLcd();
        }

        protected override string CreateFormatForLcd()
        {
            return GenerateFormatFor(HmiTextGadgetProperties.DisplayNameLcd.Get(this), HmiTextGadgetProperties.FormattingString.Get(this), HmiTextGadgetProperties.Unit.Get(this),
                                     AutomatedSpaces);
        }

        /// <summary>
        /// Follows the same joining rules as the analog indicator. Nulls become empty, a missing
        /// value part returns the bare name, and with automated spaces on a space goes only between
        /// non-empty neighbours. For example, "Set", "###" and "rpm" give "Set ### rpm".
        /// </summary>
        private static string GenerateFormatFor(string displayName, string formattingString, string unit, bool automatedSpaces)
        {
            displayName = displayName ?? "";
            formattingString = formattingString ?? "";
            unit = unit ?? "";

            if (string.IsNullOrEmpty(unit) && string.IsNullOrEmpty(formattingString))
                return displayName;

            if (automatedSpaces && !string.IsNullOrEmpty(displayName))
                displayName += " ";

            displayName += formattingString;

            if (automatedSpaces && !string.IsNullOrEmpty(formattingString) && !string.IsNullOrEmpty(unit))
                displayName += " ";

            displayName += unit;

            return displayName;
        }

        /// <summary>
        /// Replaces only the property that matches prop and reads the others from the gadget. A new
        /// AutomatedSpaces value must be a bool.
        /// </summary>
        public override string GetUpdatedLcdFormatString(PropertyDefinitionBase prop, object newValue)
        {
            if (FormatForProperties.Contains(prop.Name))
            {
                var displayName = prop.Equals(HmiTextGadgetProperties.DisplayNameLcd) ? newValue as string : HmiTextGadgetProperties.DisplayNameLcd.Get(this);
                var formattingString = prop.Equals(HmiTextGadgetProperties.FormattingString) ? newValue as string : HmiTextGadgetProperties.FormattingString.Get(this);
                var unit = prop.Equals(HmiTextGadgetProperties.Unit) ? newValue as string : HmiTextGadgetProperties.Unit.Get(this);
                var automatedSpaces = prop.Equals(HmiTextGadgetProperties.AutomatedSpaces) ? (bool)newValue : AutomatedSpaces;

                return GenerateFormatFor(displayName, formattingString, unit, automatedSpaces);
            }

            return m_FormatForLcd;
        }

        /// <summary>
        /// Formats the linked variable's initial value with the gadget's formatting string and puts
        /// it in place of the placeholder. Falls back to FormatForLcd when there is no link or no
        /// initial value.
        /// </summary>
        public override string GetPreviewExportString()
        {
            var initialValue = "";
            var link = Link?.TargetObject;

            if (link is Variable)
                initialValue = ((Variable)link).InitialValue?.ToString();

            if (link is VariableModel)
                initialValue = ((VariableModel)link).GetInstanceInitialValue();

            if (link != null && !string.IsNullOrEmpty(initialValue))
            {
                var format = HmiTextGadgetProperties.FormattingString.Get(this);
                var formattedValue = HmiTextTemplatePreviewGenerator.ApplyFormatString(format, initialValue);

                return GetUpdatedLcdFormatString(HmiTextGadgetProperties.FormattingString, formattedValue);
            }

            return FormatForLcd;
        }

        #endregion

        /// <summary>
        /// Ties this gadget to its entry in HmiTextGadgetDefinitions.
        /// </summary>
        public override IHmiTextGadgetDefinition GadgetDefinition => HmiTextGadgetDefinitions.AnalogSetterGadget;
    }


    /// <summary>
    /// HMI gadget used to display a static Boolean value, that should not be changed through the HMI.
    /// </summary>
    [SerializationGuidAttribute("91B1E465-234B-42C8-9BC8-7C6722EFD208")]
    public class BoolTPGGadget : TPGGadgetBase, IAlwaysOpenableTextGadget, IAutomatedSpacesGadget
    {
        #region Fields

        /// <summary>
        /// The layout depends on the true and false texts rather than on a formatting string and
        /// unit, because the value field must fit either text.
        /// </summary>
        private static readonly IEnumerable<string> FormatForProperties =
            new[]
            {
                HmiTextGadgetProperties.DisplayNameLcd.Name,
                HmiTextGadgetProperties.TrueText.Name,
                HmiTextGadgetProperties.FalseText.Name,
                HmiTextGadgetProperties.AutomatedSpaces.Name
            };

        #endregion

        #region Constructors

        public BoolTPGGadget()
        {
        }

        #endregion

        #region Properties

        public bool AutomatedSpaces => HmiTextGadgetProperties.AutomatedSpaces.Get(this);

        #endregion

        #region Methods

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (FormatForProperties.Contains(propertyName))
                FormatForLcd = CreateFormatForLcd();
        }

        /// <summary>
        /// Builds the format from the stored display name, both state texts and the spacing flag.
        /// </summary>
        protected override string CreateFormatForLcd()
        {
            return GenerateFormatFor(HmiTextGadgetProperties.DisplayNameLcd.Get(this), HmiTextGadgetProperties.TrueText.Get(this), HmiTextGadgetProperties.FalseText.Get(this), AutomatedSpaces);
        }

        /// <summary>
        /// Appends a field of '#' as wide as the longer of the true and false texts, with null
        /// texts counted as empty. With spaces on, "Pump", "ON" and "OFF" give "Pump ###".
        /// </summary>
        private static string GenerateFormatFor(string displayName, string trueText, string falseText, bool automatedSpaces)
        {
            displayName = displayName ?? "";

            // The value field is never empty, so the space after a non-empty name always has text
            // on both sides.
            if (automatedSpaces && !string.IsNullOrEmpty(displayName))
                displayName += " ";

            var lengthOfValue = 0;

            trueText = trueText ?? "";
            falseText = falseText ?? "";

            lengthOfValue = Math.Max(trueText.Length, falseText.Length);
            // Two empty texts would give a zero-width field, so one '#' is kept. With spaces on
            // and both texts empty, "Pump" gives "Pump #".
            if (lengthOfValue <= 0)
                lengthOfValue = 1; //minimum length is 1 character!

            return string.Format("{0}{1}", displayName, new string('#', lengthOfValue));
        }

        /// <summary>
        /// Either state text can be replaced by newValue, and a non-string value counts as empty. A
        /// new AutomatedSpaces value must be a bool.
        /// </summary>
        public override string GetUpdatedLcdFormatString(PropertyDefinitionBase prop, object newValue)
        {
            if (FormatForProperties.Contains(prop.Name))
            {
                var displayName = prop.Equals(HmiTextGadgetProperties.DisplayNameLcd) ? newValue as string : HmiTextGadgetProperties.DisplayNameLcd.Get(this);
                var trueText = prop.Equals(HmiTextGadgetProperties.TrueText) ? newValue as string : HmiTextGadgetProperties.TrueText.Get(this);
                var falseText = prop.Equals(HmiTextGadgetProperties.FalseText) ? newValue as string : HmiTextGadgetProperties.FalseText.Get(this);
                var automatedSpaces = prop.Equals(HmiTextGadgetProperties.AutomatedSpaces) ? (bool)newValue : AutomatedSpaces;

                return GenerateFormatFor(displayName, trueText, falseText, automatedSpaces);
            }

            // Properties outside the layout list leave the stored string as it is.
            return m_FormatForLcd;
        }

        #endregion

        /// <summary>
        /// Ties this gadget to its entry in HmiTextGadgetDefinitions.
        /// </summary>
        public override IHmiTextGadgetDefinition GadgetDefinition => HmiTextGadgetDefinitions.BoolTPGGadget;
    }


    /// <summary>
    /// HMI Gadget used to display the value of any variable on the LCD screen.
    /// </summary>
    [SerializationGuidAttribute("CED115A7-2476-49D3-8BAA-6E4DB77ED391")]
    public class DigitalIndicatorGadget : LinkedGadgetBase, IAutomatedSpacesGadget
    {
        #region Fields

        /// <summary>
        /// The layout depends on the display name, the state mapping and the spacing flag, because
        /// the field width comes from the longest state text.
        /// </summary>
        private static readonly IEnumerable<string> FormatForProperties =
            new[]
            {
                HmiTextGadgetProperties.DisplayNameLcd.Name,
                HmiTextGadgetProperties.StatesMapping.Name,
                HmiTextGadgetProperties.AutomatedSpaces.Name
            };

        #endregion

        #region Constructors

        public DigitalIndicatorGadget()
        {
        }

        #endregion

        #region Properties

        public bool AutomatedSpaces => HmiTextGadgetProperties.AutomatedSpaces.Get(this);

        #endregion

        #region Methods

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (FormatForProperties.Contains(propertyName))
                FormatForLcd = CreateFormatForLcd();
        }

        protected override string CreateFormatForLcd()
        {
            return GenerateFormatFor(HmiTextGadgetProperties.DisplayNameLcd.Get(this), HmiTextGadgetProperties.StatesMapping.Get(this),
                                     AutomatedSpaces);
        }

        /// <summary>
        /// Reserves room for the longest state text. With spaces on, states "OFF" and "RUNNING" and
        /// name "Mode" give "Mode #######". A null mapping or a null longest text gives width 0,
        /// which is then raised to 1.
        /// </summary>
        private static string GenerateFormatFor(string displayName, StateMappings states, bool automatedSpaces)
        {
            displayName = displayName ?? "";

            if (automatedSpaces && !string.IsNullOrEmpty(displayName))
                displayName += " ";

            var lengthOfValue = 0;

            if (states != null)
                lengthOfValue = (states.GetLongestText() ?? string.Empty).Length;

            if (lengthOfValue <= 0)
                lengthOfValue = 1; //minimum length is 1 character!

            return string.Format("{0}{1}", displayName, new string('#', lengthOfValue));
        }

        public override string GetUpdatedLcdFormatString(PropertyDefinitionBase prop, object newValue)
        {
            if (FormatForProperties.Contains(prop.Name))
            {
                var displayName = prop.Equals(HmiTextGadgetProperties.DisplayNameLcd) ? newValue as string : HmiTextGadgetProperties.DisplayNameLcd.Get(this);
                // A new value that is not a StateMappings becomes null, which gives a
                // one-character field.
                var statesmaping = prop.Equals(HmiTextGadgetProperties.StatesMapping) ? newValue as StateMappings : HmiTextGadgetProperties.StatesMapping.Get(this);
                var automatedSpaces = prop.Equals(HmiTextGadgetProperties.AutomatedSpaces) ? (bool)newValue : AutomatedSpaces;

                return GenerateFormatFor(displayName, statesmaping, automatedSpaces);
            }

            return m_FormatForLcd;
        }


        /// <summary>
        /// Shows the state text that matches the linked variable's initial value instead of the '#'
        /// field. It first compares a numeric value with each state's Value. It then maps a Boolean
        /// text to the state with Value 1 for true or 0 for false. Last, it uses the default state.
        /// FirstOrDefault means the first matching state wins when several states share a value.
        /// </summary>
        public override string GetPreviewExportString()
        {
            var initialValue = "";
            var link = Link?.TargetObject;

            if (link is Variable)
                initialValue = ((Variable)link).InitialValue?.ToString();
            if (link is VariableModel)
                initialValue = ((VariableModel)link).GetInstanceInitialValue();

            var stateMapping = HmiTextGadgetProperties.StatesMapping.Get(this);

            string stateName = null;

            // With no link or an empty initial value, both lookups are skipped and only the
            // default state is tried.
            if (!string.IsNullOrEmpty(initialValue))
            {
                // try to convert to a numeric value first...
                if (HmiTextTemplatePreviewGenerator.TryGetNumericValue(initialValue) is decimal decVal)
                {
                    stateName = stateMapping.FirstOrDefault(state => state.Value == decVal)?.Text;
                }

                // If that does't give a value, try convert it to Boolean value...
                if (string.IsNullOrEmpty(stateName) && bool.TryParse(initialValue, out var bVal))
                {
                    // bool.TryParse ignores case, so an initial value of "TRUE" selects the first
                    // state whose Value is 1.
                    stateName = stateMapping.FirstOrDefault(state => bVal ? state.Value == 1m : state.Value == 0m)?.Text;
                }
            }

            // if we could not find a state match - use the default state for the preview...
            if (string.IsNullOrEmpty(stateName))
                stateName = stateMapping.FirstOrDefault(state => state.IsDefaultState)?.Text;


            // Any found state text, even an empty one, takes the place of the field. Only when no
            // state matches at all, including no default state, does the preview fall back to
            // FormatForLcd.
            if (stateName != null)
            {
                var displayName = HmiTextGadgetProperties.DisplayNameLcd.Get(this);

                // Uses the same spacing rule as GenerateFormatFor, so the preview text lines up
                // with the '#' layout.
                if (HmiTextGadgetProperties.AutomatedSpaces.Get(this) && !string.IsNullOrEmpty(displayName))
                    displayName += " ";

                return displayName + stateName;
            }

            return FormatForLcd;
        }

        #endregion

        /// <summary>
        /// Ties this gadget to its entry in HmiTextGadgetDefinitions.
        /// </summary>
        public override IHmiTextGadgetDefinition GadgetDefinition => HmiTextGadgetDefinitions.DigitalIndicatorGadget;
    }


    /// <summary>
    /// HMI Gadget used to let the user change the value of any variable on the LCD screen.
    /// </summary>
    [SerializationGuidAttribute("5EB87332-1D64-4B83-80AC-791BF9C00B3C")]
    public class DigitalSetterGadget : LinkedGadgetBase, IAlwaysOpenableTextGadget, IAutomatedSpacesGadget
    {
        #region Fields

        /// <summary>
        /// Like the digital indicator, the layout is driven by the display name, the state mapping
        /// and the spacing flag.
        /// </summary>
        private static readonly IEnumerable<string> FormatForProperties =
            new[]
            {
                HmiTextGadgetProperties.DisplayNameLcd.Name,
                HmiTextGadgetProperties.StatesMapping.Name,
                HmiTextGadgetProperties.AutomatedSpaces.Name
            };

        #endregion

        #region Constructors

        public DigitalSetterGadget()
        {
        }

        #endregion

        #region Properties

        public bool AutomatedSpaces => HmiTextGadgetProperties.AutomatedSpaces.Get(this);

        #endregion

        #region Methods

        /// <summary>
        /// Rebuilds the format after the base handling, and only for layout properties.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (FormatForProperties.Contains(propertyName))
                FormatForLcd = CreateFormatForLcd();
        }

        protected override string CreateFormatForLcd()
        {
            return GenerateFormatFor(HmiTextGadgetProperties.DisplayNameLcd.Get(this), HmiTextGadgetProperties.StatesMapping.Get(this),
                                     AutomatedSpaces);
        }

        /// <summary>
        /// The '#' field is as wide as the longest state text, with a minimum of one character.
        /// With spaces on, states "OPEN" and "CLOSED" and name "Valve" give "Valve ######".
        /// </summary>
        private static string GenerateFormatFor(string displayName, StateMappings states, bool automatedSpaces)
        {
            displayName = displayName ?? "";

            if (automatedSpaces && !string.IsNullOrEmpty(displayName))
                displayName += " ";

            var lengthOfValue = 0;

            if (states != null)
                lengthOfValue = (states.GetLongestText() ?? string.Empty).Length;

            if (lengthOfValue <= 0)
                lengthOfValue = 1; //minimum length is 1 character!

            return string.Format("{0}{1}", displayName, new string('#', lengthOfValue));
        }

        public override string GetUpdatedLcdFormatString(PropertyDefinitionBase prop, object newValue)
        {
            if (FormatForProperties.Contains(prop.Name))
            {
                var displayName = prop.Equals(HmiTextGadgetProperties.DisplayNameLcd) ? newValue as string : HmiTextGadgetProperties.DisplayNameLcd.Get(this);
                // A replacement value that is not a StateMappings becomes null and shrinks the
                // field to one '#'.
                var statesmaping = prop.Equals(HmiTextGadgetProperties.StatesMapping) ? newValue as StateMappings : HmiTextGadgetProperties.StatesMapping.Get(this);
                var automatedSpaces = prop.Equals(HmiTextGadgetProperties.AutomatedSpaces) ? (bool)newValue : AutomatedSpaces;

                return GenerateFormatFor(displayName, statesmaping, automatedSpaces);
            }

            return m_FormatForLcd;
        }

        /// <summary>
        /// Looks up a state by the initial value in three steps: numeric value, then Boolean text,
        /// then the default state. The found text replaces the field in the preview.
        /// </summary>
        public override string GetPreviewExportString()
        {
            var initialValue = "";
            var link = Link?.TargetObject;

            if (link is Variable)
                initialValue = ((Variable)link).InitialValue?.ToString();
            if (link is VariableModel)
                initialValue = ((VariableModel)link).GetInstanceInitialValue();

            var stateMapping = HmiTextGadgetProperties.StatesMapping.Get(this);

            string stateName = null;

            // With an empty initial value, the lookup goes straight to the default state.
            if (!string.IsNullOrEmpty(initialValue))
            {
                // try to convert to a numeric value first...
                if (HmiTextTemplatePreviewGenerator.TryGetNumericValue(initialValue) is decimal decVal)
                {
                    stateName = stateMapping.FirstOrDefault(state => state.Value == decVal)?.Text;
                }

                // If that does't give a value, try convert it to Boolean value...
                if (string.IsNullOrEmpty(stateName) && bool.TryParse(initialValue, out var bVal))
                {
                    // A parsed true matches Value 1 and a parsed false matches Value 0. The first
                    // such state in the mapping is used.
                    stateName = stateMapping.FirstOrDefault(state => bVal ? state.Value == 1m : state.Value == 0m)?.Text;
                }
            }

            // if we could not find a state match - use the default state for the preview...
            if (string.IsNullOrEmpty(stateName))
                stateName = stateMapping.FirstOrDefault(state => state.IsDefaultState)?.Text;


            // A null stateName means no state matched, including no default state, so the '#'
            // layout is returned.
            if (stateName != null)
            {
                var displayName = HmiTextGadgetProperties.DisplayNameLcd.Get(this);

                if (HmiTextGadgetProperties.AutomatedSpaces.Get(this) && !string.IsNullOrEmpty(displayName))
                    displayName += " ";

                return displayName + stateName;
            }

            return FormatForLcd;
        }

        #endregion

        /// <summary>
        /// Ties this gadget to its entry in HmiTextGadgetDefinitions.
        /// </summary>
        public override IHmiTextGadgetDefinition GadgetDefinition => HmiTextGadgetDefinitions.DigitalSetterGadget;
    }

    #endregion
}
