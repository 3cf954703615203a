#region Using Directives

using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Nt;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.ImageParser;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

#endregion // Using Directives

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// Implements the default generators for the graphic properties.
    /// </summary>
    internal static class DefaultPropertyValueGeneratorsGraphic
    {
        private const string DefaultFormattingString_NumericType = "##.#";
        private const string DefaultFormattingString_StringType = "#";
        internal const string DigitalSetterButtons_DefaultActiveColor = "#FF8FC73E";

        #region GadgetStyle generator
        /// <summary>
        /// Applies only to inherited values. The style reference comes from the page that holds the
        /// gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator GadgetStyle =
            LinkedVariableGeneratorFactory.CreateCustom<ItemReference, HmiLinkBase>(GadgetProperties.VariableProperty, GadgetProperties.GadgetStylesProperty,
                GetDefaultGadgetStyle, HmiInheritance.InheritedOnly);

        /// <summary>
        /// Takes the gadget style from the parent page's GadgetStyles property. It returns null for
        /// a non-gadget target or a gadget without a parent page.
        /// </summary>
        private static Tuple<ItemReference, bool> GetDefaultGadgetStyle(object target)
        {
            var gadget = target as GadgetBase;
            if (gadget != null)
            {
                var parentPage = gadget.ParentPage;
                if (parentPage != null)
                {
                    return Tuple.Create(GraphicEditorPageProperties.GadgetStylesProperty.Get(parentPage), true);
                }
            }
            return null;
        }
        #endregion // GadgetStyle generator

        #region Common style generators

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator TooltipGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.TooltipProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator WidthGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.WidthProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HeightGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.HeightProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MinWidthGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.MinWidthProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MinHeightGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.MinHeightProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator BackgroundGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.BackgroundProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("digitalsettercombobox", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator OptionsBackgroundColorGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.OptionsBackgroundColorProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator BorderColorGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.BorderColorProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator BorderThicknessGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.BorderThicknessProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator CornerRadiusGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.CornerRadiusProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator FontSizeGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.FontSizeProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator FontFamilyGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.FontFamilyProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator BoldTextGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.BoldTextProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ItalicTextGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.ItalicTextProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ForegroundGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.ForegroundProperty, true);

        #endregion // Common style generators

        #region States mapping generators

        /// <summary>
        /// The style-based mapping is registered at 100. The default, inherited and enumerated-type
        /// generators for the same property use 99, 110 and 120.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("digitalindicator", 100)]
        [HmiPropertyDefaultValueGeneratorExport("digitalsetter", 100)]
        [HmiPropertyDefaultValueGeneratorExport("digitalsettercombobox", 100)]
        [HmiPropertyDefaultValueGeneratorExport("digitalsetterbuttons", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StatesMappingGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.StatesMappingProperty, true);

        /// <summary>
        /// Default event for inheritable and non-inheritable properties of FalseStateDescription and
        /// for non-inheritable properties of TrueStateDescription.
        /// </summary>
        /// <param name="target">Gadget object.</param>
        /// <returns>Array of all state mapping objects for the selected gadget.</returns>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("digitalindicator", 99)]
        [HmiPropertyDefaultValueGeneratorExport("digitalsetter", 99)]
        [HmiPropertyDefaultValueGeneratorExport("digitalsettercombobox", 99)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StatesMappingGenerator_Default =
            LinkedVariableGeneratorFactory.CreateCustom<HmiGraphicStateMappings, HmiLinkBase>(GadgetProperties.VariableProperty,
                GadgetProperties.StatesMappingProperty,
                GetDefaultStatesMapping,
                HmiInheritance.NotInheritedOnly);

        /// <summary>
        /// Builds the non-inherited state mappings from the shared default set. The result is
        /// always a non-null tuple, so this generator always supplies a value, even when the target
        /// is not a gadget.
        /// </summary>
        private static Tuple<HmiGraphicStateMappings, bool> GetDefaultStatesMapping(object target)
        {
            // The shared default is cloned first. Text formatting is then written into each
            // mapping, and the button variants also overwrite BackgroundColor. Working on the
            // clone keeps those per-gadget edits out of HmiGraphicStateMappings.Default, which
            // every other gadget reads.
            var returnedValue =
                HmiGraphicStateMappings.Default.Clone() as HmiGraphicStateMappings;

            // Text formatting is copied only when the target is a gadget. For any other target the
            // cloned defaults are returned unchanged.
            if (target is GadgetBase)
                foreach (var graphicStateMapping in returnedValue)
                    HmiGraphicStateMapping.CopyTextFormatting((GadgetBase)target, graphicStateMapping);

            return Tuple.Create(returnedValue, true);
        }

        /// <summary>
        /// Separate registration for the buttons gadget, so its mappings get the active background
        /// colour.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("digitalsetterbuttons", 99)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StatesMappingGenerator_Default_Buttons =
            LinkedVariableGeneratorFactory.CreateCustom<HmiGraphicStateMappings, HmiLinkBase>(GadgetProperties.VariableProperty,
                GadgetProperties.StatesMappingProperty,
                GetDefaultStatesMapping_Buttons,
                HmiInheritance.NotInheritedOnly);

        /// <summary>
        /// Default event for inheritable and non-inheritable properties of FalseStateDescription and
        /// for non-inheritable properties of TrueStateDescription.
        /// </summary>
        /// <param name="target">Gadget object.</param>
        /// <returns>Default state mapping objects for the digital setter buttons gadget.</returns>
        private static Tuple<HmiGraphicStateMappings, bool> GetDefaultStatesMapping_Buttons(object target)
        {
            // Reuses the common default so both variants start from the same cloned mappings. Only
            // the background colour differs for the buttons gadget.
            var mappings = GetDefaultStatesMapping(target);

            // The checks cover a null tuple, a false flag and a missing collection. If any one
            // holds, the result passes through unchanged and no colour is written.
            if (mappings != null && mappings.Item2 && mappings.Item1 != null)
            {
                foreach (var mapping in mappings.Item1)
                {
                    // Every state gets the same active colour. The value is a WPF ARGB string
                    // whose first byte, FF, makes it fully opaque.
                    mapping.BackgroundColor = DigitalSetterButtons_DefaultActiveColor;
                }
            }

            return mappings;
        }


        /// <summary>
        /// Default event for inheritable properties of StatesMappings.
        /// </summary>
        /// <param name="target">Gadget object.</param>
        /// <param name="variable">The linked variable.</param>
        /// <returns>Array of all inherited state mapping objects for the selected gadget.</returns>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("digitalindicator", 110)]
        [HmiPropertyDefaultValueGeneratorExport("digitalsetter", 110)]
        [HmiPropertyDefaultValueGeneratorExport("digitalsettercombobox", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StatesMappingGenerator_Inherited =
            LinkedVariableGeneratorFactory.CreateCustom<HmiGraphicStateMappings, HmiLinkBase>(GadgetProperties.VariableProperty,
                GadgetProperties.StatesMappingProperty,
                GetInheritedStatesMapping,
                HmiInheritance.InheritedOnly);

        /// <summary>
        /// Buttons counterpart of the inherited generator, registered at the same 110.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("digitalsetterbuttons", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StatesMappingGenerator_Inherited_Buttons =
            LinkedVariableGeneratorFactory.CreateCustom<HmiGraphicStateMappings, HmiLinkBase>(GadgetProperties.VariableProperty,
                GadgetProperties.StatesMappingProperty,
                GetInheritedStatesMapping_Buttons,
                HmiInheritance.InheritedOnly);

        /// <summary>
        /// Returns null when no variable is linked or the variable carries no DefaultStatesMapping.
        /// The caller then gets no value from this generator.
        /// </summary>
        private static Tuple<HmiGraphicStateMappings, bool> GetInheritedStatesMapping(object target, object variable)
        {
            if (variable != null)
            {
                var variableMappings = HmiTemporaryProperties.DefaultStatesMapping.Get(variable);
                if (variableMappings != null)
                {
                    // The variable's mappings are wrapped in a new collection before text
                    // formatting is applied. Formatting is applied to that wrapper, not to the
                    // collection reference held by the variable's temporary property.
                    var mappings = new HmiGraphicStateMappings(variableMappings);
                    var targetAsGadget = target as GadgetBase;
                    if (targetAsGadget != null)
                        foreach (var graphicStateMapping in mappings)
                            HmiGraphicStateMapping.CopyTextFormatting(targetAsGadget, graphicStateMapping);
                    return Tuple.Create(mappings, true);
                }
            }

            return null;
        }

        /// <summary>
        /// Default event for inheritable properties of StatesMappings.
        /// </summary>
        /// <param name="target">Gadget object.</param>
        /// <param name="variable">The linked variable.</param>
        /// <returns>Default state mapping objects for the digital setter buttons gadget.</returns>
        private static Tuple<HmiGraphicStateMappings, bool> GetInheritedStatesMapping_Buttons(object target, object variable)
        {
            // Starts from the variable's own mappings. A null result here means no variable
            // mapping exists, and that null is returned unchanged.
            var mappings = GetInheritedStatesMapping(target, variable);

            if (mappings != null && mappings.Item2 && mappings.Item1 != null)
            {
                foreach (var mapping in mappings.Item1)
                {
                    // The background colour is forced on top of the variable's mappings. Text
                    // formatting is then copied again for each mapping after the colour is set.
                    mapping.BackgroundColor = DigitalSetterButtons_DefaultActiveColor;
                    HmiGraphicStateMapping.CopyTextFormatting(target as GadgetBase, mapping);
                }
            }

            return mappings;
        }

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("digitalindicator", 120)]
        [HmiPropertyDefaultValueGeneratorExport("digitalsetter", 120)]
        [HmiPropertyDefaultValueGeneratorExport("digitalsettercombobox", 120)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StatesMappingGenerator_EnumeratedType =
            LinkedVariableGeneratorFactory.CreateCustom<HmiGraphicStateMappings, HmiLinkBase>(GadgetProperties.VariableProperty,
                GadgetProperties.StatesMappingProperty,
                GetDefaultStatesMapping_EnumeratedType,
                HmiInheritance.NotInheritedOnly);

        /// <summary>
        /// Buttons counterpart of the enumerated-type generator, registered at the same 120.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("digitalsetterbuttons", 120)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StatesMappingGenerator_EnumeratedType_Buttons =
            LinkedVariableGeneratorFactory.CreateCustom<HmiGraphicStateMappings, HmiLinkBase>(GadgetProperties.VariableProperty,
                GadgetProperties.StatesMappingProperty,
                GetDefaultStatesMapping_EnumeratedType_Buttons,
                HmiInheritance.NotInheritedOnly);

        private static Tuple<HmiGraphicStateMappings, bool> GetDefaultStatesMapping_EnumeratedType(object target, object variable)
        {
            // The enumerated-type mapping is computed from the target alone. The variable argument
            // is not consulted here.
            var defaultStatesMapping = DefaultPropertyValueGeneratorsImpl.GetDefaultStatesMapping_EnumeratedType(target);
            // The result is used only when the tuple exists and its flag is true. In every other
            // case this generator yields null.
            if (defaultStatesMapping != null && defaultStatesMapping.Item2)
            {
                // The mappings are wrapped in a new collection before text formatting is applied.
                var mappings = new HmiGraphicStateMappings(defaultStatesMapping.Item1);
                var targetAsGadget = target as GadgetBase;
                if (targetAsGadget != null)
                    foreach (var statesMapping in mappings)
                        HmiGraphicStateMapping.CopyTextFormatting(targetAsGadget, statesMapping);

                return Tuple.Create(mappings, true);
            }
            return null;
        }

        private static Tuple<HmiGraphicStateMappings, bool> GetDefaultStatesMapping_EnumeratedType_Buttons(object target, object variable)
        {
            // Same pattern as the inherited buttons variant: take the enumerated-type mappings,
            // then force the active background colour and copy the text formatting onto each
            // state.
            var mappings = GetDefaultStatesMapping_EnumeratedType(target, variable);
            if (mappings != null && mappings.Item2 && mappings.Item1 != null)
            {
                foreach (var mapping in mappings.Item1)
                {
                    mapping.BackgroundColor = DigitalSetterButtons_DefaultActiveColor;
                    HmiGraphicStateMapping.CopyTextFormatting(target as GadgetBase, mapping);
                }
            }
            return mappings;
        }

        /// <summary>
        /// Default event for the alarm gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("alarm", 100)]
        [HmiPropertyDefaultValueGeneratorExport("alarmpoint", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AlarmStatesMappingGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.AlarmStatesMappingProperty, true);


        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("tpgint", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator IntTpgStatesMappingGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.IntTpgStatesMappingProperty, true);



        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("tpgbool", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator BoolTpgStatesMappingGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.BoolTpgStatesMappingProperty, true);

        /// <summary>
        /// Default event for integer type TPG gadgets.
        /// If user variable is type of TPG type and it has any kind of image set then default is images mapped
        /// to states like inside source code editor. Otherwise it is just default mappings with default images names (without source).
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("tpgint", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StatesMappingGenerator_IntTPG =
            LinkedVariableGeneratorFactory.CreateCustom<HmiGraphicIntTPGStateMappings, HmiLinkBase>(GadgetProperties.VariableProperty,
                GadgetProperties.IntTpgStatesMappingProperty,
                GetDefaultIntTpgStates,
                HmiInheritance.NotInheritedOnly);

        /// <summary>
        /// Default event for boolean type TPG gadgets.
        /// If user variable is type of TPG type and it has any kind of image set then default is images mapped
        /// to states like inside source code editor. Otherwise it is just default mappings with default images names (without source).
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("tpgbool", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StatesMappingGenerator_BoolTPG =
            LinkedVariableGeneratorFactory.CreateCustom<HmiGraphicBoolTPGStateMappings, HmiLinkBase>(GadgetProperties.VariableProperty,
                GadgetProperties.BoolTpgStatesMappingProperty,
                GetDefaultBoolTpgStates,
                HmiInheritance.NotInheritedOnly);

        /// <summary>
        /// Builds boolean TPG mappings from the gadget when the helper can create them. Otherwise
        /// it falls back to the static mappings without images.
        /// </summary>
        private static Tuple<HmiGraphicBoolTPGStateMappings, bool> GetDefaultBoolTpgStates(object target, object variable)
        {
            var mappings = StateMappingsHelpersHmi.CreateTPGStateMappingsForGadget(target,
                (IList<HmiGraphicStateMapping> items) => new HmiGraphicBoolTPGStateMappings(
                    items),
                HmiGraphicStateMapping.DefaultGraphicStateDescriptionConverter,
                HmiGraphicStateMapping.DefaultGraphicPersistentStateDescriptionConverter);
            // A null from the helper selects the static defaults. That branch always returns a
            // value, even when the target is not a gadget; in that case CopyTextFormatting
            // receives null.
            if (mappings == null)
            {
                // Create default static mappings.
                mappings = HmiGraphicBoolTPGStateMappings.DefaultWithoutImages.Clone()
                                   as HmiGraphicBoolTPGStateMappings;

                foreach (var graphicStateMapping in mappings)
                    HmiGraphicStateMapping.CopyTextFormatting(target as GadgetBase, graphicStateMapping);

                return Tuple.Create(mappings, true);
            }

            // When the helper did return mappings, a value is produced only for a gadget target. A
            // non-gadget target yields null.
            var targetAsGadget = target as GadgetBase;
            if (targetAsGadget != null)
            {
                // Formatting is applied to the collection as a whole, unlike the static branch,
                // which formats each mapping separately.
                HmiGraphicStateMappings.CopyTextFormatting(targetAsGadget, mappings);
                return Tuple.Create(mappings, true);
            }
            return null;
        }

        /// <summary>
        /// Integer TPG counterpart of GetDefaultBoolTpgStates. It has the same three outcomes:
        /// static defaults when the helper returns null, formatted helper mappings for a gadget,
        /// and null otherwise.
        /// </summary>
        private static Tuple<HmiGraphicIntTPGStateMappings, bool> GetDefaultIntTpgStates(object target, object variable)
        {
            var mappings = StateMappingsHelpersHmi.CreateTPGStateMappingsForGadget(target,
                (IList<HmiGraphicStateMapping> items) => new HmiGraphicIntTPGStateMappings(
                    items),
                HmiGraphicStateMapping.DefaultGraphicStateDescriptionConverter,
                HmiGraphicStateMapping.DefaultGraphicPersistentStateDescriptionConverter);
            if (mappings == null)
            {
                // Create default static mappings.
                mappings = HmiGraphicIntTPGStateMappings.DefaultWithoutImages.Clone()
                    as HmiGraphicIntTPGStateMappings;

                foreach (var graphicStateMapping in mappings)
                    HmiGraphicStateMapping.CopyTextFormatting(target as GadgetBase, graphicStateMapping);

                return Tuple.Create(mappings, true);
            }

            var targetAsGadget = target as GadgetBase;
            if (targetAsGadget != null)
            {
                HmiGraphicStateMappings.CopyTextFormatting(targetAsGadget, mappings);
                return Tuple.Create(mappings, true);
            }
            return null;
        }

        #endregion // States mapping generators

        #region Name-Generator

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator NameGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.NameProperty, true);

        /// <summary>
        /// Generator for name property.
        /// Returns: Link full path.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("alarm", 110)]
        [HmiPropertyDefaultValueGeneratorExport("alarmpoint", 110)]
        public static IHmiGadgetPropertyDefaultValueGenerator NameGeneratorInherited = LinkedVariableGeneratorFactory.CreateCustom<string, HmiLinkBase>(
            GadgetProperties.VariableProperty,
            GadgetProperties.NameProperty,
            GetInheritedName, HmiInheritance.InheritedOnly);

        /// <summary>
        /// Generator for name property.
        /// Returns: the constant text - "Grouping".
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("gadgetGrouping", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator NameGenerator_GadgetGrouping = SimplePropertyValueGenerators
            .FromConstant(GadgetProperties.NameProperty, "Grouping");

        /// <summary>
        /// Names an alarm gadget after the path of its link. It returns null when there is no link
        /// or the path comes out empty, so an empty name is never supplied.
        /// </summary>
        private static Tuple<string, bool> GetInheritedName(object target, object variable)
        {
            var linkedGadget = target as IHmiLinkedGadget;
            if (linkedGadget != null && linkedGadget.Link != null)
            {
                string name = GetUnescapedFullPathFromLink(linkedGadget.Link);
                if (!string.IsNullOrEmpty(name))
                {
                    return Tuple.Create(name, true);
                }
            }
            return null;
        }

        /// <summary>
        /// Unwraps link wrappers and returns the link's path with every "$" removed. It never
        /// returns null; an unrecognised link type yields an empty string.
        /// </summary>
        private static string GetUnescapedFullPathFromLink(IHmiLinkBase link)
        {
            // A device variable link is replaced by its inner link first, so the checks below see
            // the wrapped link type.
            var deviceVariableLink = link as IHmiDeviceVariableLink;
            if (deviceVariableLink != null)
                link = ((IHmiChainLink)deviceVariableLink).InnerLink;

            var externalVariableLink = link as ExternalVariableLink;
            // External variable links return their FullPathPreview directly. This call has no null
            // guard, unlike the library element branch below.
            if (externalVariableLink != null)
                return ((HmiLinkBase)externalVariableLink).FullPathPreview.Replace("$", "");

            // A data source program link must be unwrapped before the ExternalProgramLink check.
            // Its inner link is what that check tests.
            var dataSourceProgramLink = link as DataSourceProgramLink;
            if (dataSourceProgramLink != null)
                link = ((DeviceProgramLink<ExternalProgramLink>)dataSourceProgramLink).InnerLink;

            var externalProgramLink = link as ExternalProgramLink;
            // Program links use only the name identifier, not a full path. No "$" is stripped
            // here.
            if (externalProgramLink != null)
                return externalProgramLink.NameIdentifier?.Value ?? string.Empty;

            var libraryElementPathLink = link as LibraryElementPathLink;
            if (libraryElementPathLink != null)
                return ((HmiLinkBase)libraryElementPathLink).FullPathPreview?.Replace("$", "") ?? string.Empty;

            var variableModelLink = link as VariableModelLink;
            // For a null reference the empty string is substituted before Replace is applied.
            if (variableModelLink != null)
                return (variableModelLink.Reference?.GetFullPath() ?? string.Empty).Replace("$", "");

            var deviceLink = link as DeviceLink;
            // Chain links are excluded here, so a device link that also wraps another link does
            // not return its own name.
            if (deviceLink != null && !(link is IHmiChainLink))
                return deviceLink.ItemReference.GetName() ?? string.Empty;

            return string.Empty;
        }
        #endregion // Name-Generator

        #region Alarm variables

        /// <summary>
        /// This path and those below are relative to the linked variable. The alarm status,
        /// acknowledge and reset variables are resolved as members of the gadget's linked variable.
        /// </summary>
        public static readonly IIdentifier AlarmStatusVariablePath = CasePreservingIdentifier.Create(@"AlrStatus");
        /// <summary>
        /// A compound identifier made of two parts, so the acknowledge variable is the "In" member
        /// of "MkoAckSw" under the linked variable.
        /// </summary>
        public static readonly IIdentifier AlarmAcknowledgeVariablePath = CasePreservingCompoundIdentifier.Create(
            new[] { @"MkoAckSw", "In" },
            false);
        /// <summary>
        /// Built the same way as the acknowledge path, but on "MkoRstSw".
        /// </summary>
        public static readonly IIdentifier AlarmResetVariablePath = CasePreservingCompoundIdentifier.Create(
            new[] { @"MkoRstSw", "In" },
            false);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("alarm", 100)]
        public static IHmiGadgetPropertyDefaultValueGenerator AlarmStatusVariableGenerator = LinkedVariableGeneratorFactory.CreateRelative<HmiLinkBase>(
                GadgetProperties.VariableProperty,
                GadgetProperties.AlarmStatusVariableProperty,
                AlarmStatusVariablePath);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("alarm", 100)]
        public static IHmiGadgetPropertyDefaultValueGenerator AcknowledgeVariableGenerator = LinkedVariableGeneratorFactory.CreateRelative<HmiLinkBase>(
                GadgetProperties.VariableProperty,
                GadgetProperties.AcknowledgeVariableProperty,
                AlarmAcknowledgeVariablePath);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("alarm", 100)]
        public static IHmiGadgetPropertyDefaultValueGenerator ResetVariableGenerator = LinkedVariableGeneratorFactory.CreateRelative<HmiLinkBase>(
                GadgetProperties.VariableProperty,
                GadgetProperties.ResetVariableProperty,
                AlarmResetVariablePath);

        /// <summary>
        /// The alarm point state variable is a single member named "State" under the linked
        /// variable.
        /// </summary>
        public static readonly IIdentifier AlarmPointStateVariablePath = CasePreservingIdentifier.Create(@"State");

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("alarmpoint", 100)]
        public static IHmiGadgetPropertyDefaultValueGenerator AlarmPointStateVariableGenerator = LinkedVariableGeneratorFactory.CreateRelative<HmiLinkBase>(
                GadgetProperties.VariableProperty,
                GadgetProperties.AlarmPointStateVariableProperty,
                AlarmPointStateVariablePath);


        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("alarm", 100)]
        [HmiPropertyDefaultValueGeneratorExport("alarmpoint", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ConfirmAlarmAcknowledgeGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.ConfirmAlarmAcknowledgeProperty, true);

        private static string ConfirmAlarmAcknowledgeText = GT._("Are you sure that you want to Acknowledge Alarm?");

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("alarm", 100)]
        [HmiPropertyDefaultValueGeneratorExport("alarmpoint", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ConfirmAlarmResetGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.ConfirmAlarmResetProperty, true);

        private static string ConfirmAlarmResetText = GT._("Are you sure that you want to Reset Alarm?");


        #endregion // Alarm variables

        #region Format/Unit generators

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator UnitGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.UnitProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("valueindicator", 110)]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 110)]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 110)]
        [HmiPropertyDefaultValueGeneratorExport("slider", 110)]
        [HmiPropertyDefaultValueGeneratorExport("progressBar", 110)]
        [HmiPropertyDefaultValueGeneratorExport("textSetter", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DefaultUnitGenerator =
            LinkedVariableGeneratorFactory.Create<string, HmiLinkBase>(GadgetProperties.VariableProperty,
                GadgetProperties.UnitProperty, PropertyGridRulesTemporaryProperties.Unit);

        /// <summary>
        /// Registered for every gadget under the number 10, below the 100 and 110 registrations for
        /// the unit property. It supplies the property's declared default.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator UnitFallbackGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(GadgetProperties.UnitProperty,
                GadgetProperties.UnitProperty.DefaultValue);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 100)]
        [HmiPropertyDefaultValueGeneratorExport("dateTimeIndicator", 100)]
        [HmiPropertyDefaultValueGeneratorExport("dateTimeSetter", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator FormatGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.FormatProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("valueindicator", 100)]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 100)]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 100)]
        [HmiPropertyDefaultValueGeneratorExport("dateTimeIndicator", 100)]
        [HmiPropertyDefaultValueGeneratorExport("dateTimeSetter", 100)]
        [HmiPropertyDefaultValueGeneratorExport("textSetter", 100)]
        [HmiPropertyDefaultValueGeneratorExport("slider", 100)]
        [HmiPropertyDefaultValueGeneratorExport("progressBar", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AutomatedSpacesGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.AutomatedSpacesProperty, true);
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 100)]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 100)]
        [HmiPropertyDefaultValueGeneratorExport("tpgbool", 100)]
        [HmiPropertyDefaultValueGeneratorExport("tpgint", 100)]
        [HmiPropertyDefaultValueGeneratorExport("textSetter", 100)]
        [HmiPropertyDefaultValueGeneratorExport("slider", 100)]
        [HmiPropertyDefaultValueGeneratorExport("progressBar", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ValueVisibleGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.ValueVisibleProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator InteractiveValueGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.InteractiveValueProperty, true);

        /// <summary>
        /// Reads the formatting string from the variable's DefaultFormattingString temporary
        /// property. The extra string names the variable property manager method passed to the
        /// factory.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 110)]
        [HmiPropertyDefaultValueGeneratorExport("valueindicator", 110)]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 110)]
        [HmiPropertyDefaultValueGeneratorExport("slider", 110)]
        [HmiPropertyDefaultValueGeneratorExport("textSetter", 110)]
        [HmiPropertyDefaultValueGeneratorExport("progressBar", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator FormattingStringGenerator =
            LinkedVariableGeneratorFactory.Create<string, HmiLinkBase>(GadgetProperties.VariableProperty,
                GadgetProperties.FormatProperty, HmiTemporaryProperties.DefaultFormattingString,
                "RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid");

        /// <summary>
        /// string type variable default gadget value is '#'
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("valueindicator", 120), HmiPropertyDefaultValueGeneratorExport("textSetter", 120)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator FormattingStringGenerator_StringType =
            LinkedVariableGeneratorFactory.CreateCustom<string, HmiLinkBase>(GadgetProperties.VariableProperty,
                GadgetProperties.FormatProperty, GetDefaultFormattingString_StringType, HmiInheritance.NotInheritedOnly);

        /// <summary>
        /// numeric type variable default gadget value is '##.#'
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("textSetter", 105)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator FormattingStringGenerator_NumericType =
            LinkedVariableGeneratorFactory.CreateCustom<string, HmiLinkBase>(GadgetProperties.VariableProperty,
                GadgetProperties.FormatProperty, GetDefaultFormattingString_NumericType, HmiInheritance.NotInheritedOnly);

        /// <summary>
        /// fall back values. numbers with one digit before and one after (12.3).
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 100)]
        [HmiPropertyDefaultValueGeneratorExport("valueindicator", 100)]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 100)]
        [HmiPropertyDefaultValueGeneratorExport("slider", 100)]
        [HmiPropertyDefaultValueGeneratorExport("progressBar", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator FormattingStringGenerator_NumericalFallback
            = new ConstantDefaultPropertyValueGenerator<string>(GadgetProperties.FormatProperty, DefaultFormattingString_NumericType);

        /// <summary>
        /// fall back value for text.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("textSetter", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator FormattingStringGenerator_TextFallback
            = new ConstantDefaultPropertyValueGenerator<string>(GadgetProperties.FormatProperty, DefaultFormattingString_StringType);

        /// <summary>
        /// Returns "#" for a string-typed link and null for anything else, including a target that
        /// is not a linked gadget.
        /// </summary>
        private static Tuple<string, bool> GetDefaultFormattingString_StringType(object target, object variable)
        {
            var linkedGadget = target as IHmiLinkedGadget;
            if (linkedGadget != null)
            {
                var link = linkedGadget.Link;
                DataTypeSection section;
                // The data type section is tried first. The variable's own type is consulted only
                // when no section can be found, so a section that exists but is not a string type
                // still yields null.
                if (LinkHelpers.TryGetTypeSection(link, out section, null))
                {
                    if (section.IsStringType())
                        return Tuple.Create(DefaultFormattingString_StringType, true);
                }
                else
                {
                    Type type;
                    if (LinkHelpers.TryGetVariableType(link, out type) && type.IsStringType())
                    {
                        return Tuple.Create(DefaultFormattingString_StringType, true);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns "##.#" when the linked variable is boolean, real or integer; booleans count as
        /// numeric here. Every other type, and any target that is not a linked gadget, yields null.
        /// </summary>
        private static Tuple<string, bool> GetDefaultFormattingString_NumericType(object target, object variable)
        {
            var linkedGadget = target as IHmiLinkedGadget;
            if (linkedGadget != null)
            {
                var link = linkedGadget.Link;
                DataTypeSection section;
                ElementaryType.Kind kindOfVariable;
                // As in the string variant, the variable type is used only when no type section
                // can be found. A section without an elementary kind yields null rather than
                // falling back to the variable type.
                if (LinkHelpers.TryGetTypeSection(link, out section, null))
                {
                    if (section.TryGetElementaryTypeKind(out kindOfVariable) &&
                        (kindOfVariable.IsBoolKind() || kindOfVariable.IsRealKind() || kindOfVariable.IsIntegerKind()))
                    {
                        return Tuple.Create(DefaultFormattingString_NumericType, true);
                    }
                }
                else
                {
                    Type type;
                    if (LinkHelpers.TryGetVariableType(link, out type))
                    {
                        if (type.IsBoolVariableType() || type.IsRealVariableType() || type.IsIntegerVariableType())
                        {
                            return Tuple.Create(DefaultFormattingString_NumericType, true);
                        }
                    }
                }
            }
            return null;
        }

        #endregion // Format/Unit generators

        #region Decrease/Increase Button generators

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 100)]
        [HmiPropertyDefaultValueGeneratorExport("slider", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DecreaseButtonSourceGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.DecreaseButtonSourceProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 100)]
        [HmiPropertyDefaultValueGeneratorExport("slider", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DecreaseButtonStretchGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.DecreaseButtonStretchProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 100)]
        [HmiPropertyDefaultValueGeneratorExport("slider", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator IncreaseButtonSourceGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.IncreaseButtonSourceProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 100)]
        [HmiPropertyDefaultValueGeneratorExport("slider", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator IncreaseButtonStretchGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.IncreaseButtonStretchProperty, true);

        #endregion // Decrease/Increase Button generators

        #region Min/Max/Step generators

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MinValueGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.MinValueProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MaxValueGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.MaxValueProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StepValueGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.StepValueProperty, true);

        /// <summary>
        /// The step, min and max defaults come from DefaultPropertyValueGeneratorsImpl. They apply
        /// only to inherited values, except MaxGenerator, which covers the non-inherited case.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 110)]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 110)]
        [HmiPropertyDefaultValueGeneratorExport("slider", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StepGenerator =
            LinkedVariableGeneratorFactory.CreateCustom<double?, HmiLinkBase>(GadgetProperties.VariableProperty,
                GadgetProperties.StepValueProperty, DefaultPropertyValueGeneratorsImpl.GetDefaultStep, HmiInheritance.InheritedOnly);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 110)]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 110)]
        [HmiPropertyDefaultValueGeneratorExport("slider", 110)]
        [HmiPropertyDefaultValueGeneratorExport("progressBar", 110)]
        [HmiPropertyDefaultValueGeneratorExport("progressBar", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MinGenerator =
            LinkedVariableGeneratorFactory.CreateCustom<double?, HmiLinkBase>(GadgetProperties.VariableProperty,
                GadgetProperties.MinValueProperty, DefaultPropertyValueGeneratorsImpl.GetDefaultMin, HmiInheritance.InheritedOnly);

        /// <summary>
        /// Max has separate non-inherited (105) and inherited (110) generators, each backed by its
        /// own method in DefaultPropertyValueGeneratorsImpl.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 105)]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 105)]
        [HmiPropertyDefaultValueGeneratorExport("slider", 105)]
        [HmiPropertyDefaultValueGeneratorExport("progressBar", 105)]
        [HmiPropertyDefaultValueGeneratorExport("progressBar", 105)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MaxGenerator =
            LinkedVariableGeneratorFactory.CreateCustom<double?, HmiLinkBase>(GadgetProperties.VariableProperty,
                GadgetProperties.MaxValueProperty, DefaultPropertyValueGeneratorsImpl.GetDefaultMax, HmiInheritance.NotInheritedOnly);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 110)]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 110)]
        [HmiPropertyDefaultValueGeneratorExport("slider", 110)]
        [HmiPropertyDefaultValueGeneratorExport("progressBar", 110)]
        [HmiPropertyDefaultValueGeneratorExport("progressBar", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MaxGenerator_Inherited =
            LinkedVariableGeneratorFactory.CreateCustom<double?, HmiLinkBase>(GadgetProperties.VariableProperty,
                GadgetProperties.MaxValueProperty, DefaultPropertyValueGeneratorsImpl.GetDefaultMaxInherited, HmiInheritance.InheritedOnly);

        /// <summary>
        /// Registered for every gadget under the number 10 and supplies the property's declared
        /// default for min.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MinFallbackGenerator =
            new ConstantDefaultPropertyValueGenerator<double?>(GadgetProperties.MinValueProperty,
                GadgetProperties.MinValueProperty.DefaultValue);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MaxFallbackGenerator =
            new ConstantDefaultPropertyValueGenerator<double?>(GadgetProperties.MaxValueProperty,
                GadgetProperties.MaxValueProperty.DefaultValue);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StepFallbackGenerator =
            new ConstantDefaultPropertyValueGenerator<double?>(GadgetProperties.StepValueProperty,
                GadgetProperties.StepValueProperty.DefaultValue);

        #endregion // Min/Max/Step generators


        #region Text and UseTargetDeviceRTC properties generators

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator TextGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.TextProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator TextFallbackGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(GadgetProperties.TextProperty,
                GadgetProperties.TextProperty.DefaultValue);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dateTimeIndicator", 100)]
        [HmiPropertyDefaultValueGeneratorExport("dateTimeSetter", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator UseTargetDeviceRTCGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.UseTargetDeviceRTCProperty, true);

        /// <summary>
        /// Registered at 10 for the date-time gadgets, below the style generator at 100, and
        /// supplies the property's declared default.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dateTimeIndicator", 10)]
        [HmiPropertyDefaultValueGeneratorExport("dateTimeSetter", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator UseTargetDeviceRTCFallback =
            new ConstantDefaultPropertyValueGenerator<bool>(GadgetProperties.UseTargetDeviceRTCProperty,
                GadgetProperties.UseTargetDeviceRTCProperty.DefaultValue);

        #endregion

        #region Source, Stretch and Tooltip properties generators

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SourceFallbackGenerator =
            new ConstantDefaultPropertyValueGenerator<ItemReference>(GadgetProperties.SourceProperty,
                GadgetProperties.SourceProperty.DefaultValue);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StretchFallbackGenerator
            = new ConstantDefaultPropertyValueGenerator<GadgetImageStretch>(GadgetProperties.StretchProperty,
                GadgetProperties.StretchProperty.DefaultValue);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("image", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SourceRotationGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.SourceRotationProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("image", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SourceMirrorGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.SourceMirrorProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator TooltipFallback
            = new ConstantDefaultPropertyValueGenerator<string>(GadgetProperties.TooltipProperty,
                GadgetProperties.TooltipProperty.DefaultValue);

        /// <summary>
        /// Gadget horizontal alignment inside grid.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HorizontalAlignmentFallbackGenerator
            = new ConstantDefaultPropertyValueGenerator<HorizontalAlignment>(GadgetProperties.HorizontalAlignmentProperty,
                GadgetProperties.HorizontalAlignmentProperty.DefaultValue);

        /// <summary>
        /// Gadget vertical alignment inside grid.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalAlignmentFallbackGenerator
            = new ConstantDefaultPropertyValueGenerator<VerticalAlignment>(GadgetProperties.VerticalAlignmentProperty,
                GadgetProperties.VerticalAlignmentProperty.DefaultValue);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HorizontalAlignmentGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.HorizontalAlignmentProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalAlignmentGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.VerticalAlignmentProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SourceGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.SourceProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StretchGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.StretchProperty, true);

        /// <summary>
        /// Gadget horizontal alignment inside grid. Gadget is instantiated inside cell of the grid.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ImageHorizontalAlignmentGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.ImageHorizontalAlignmentProperty, true);

        /// <summary>
        /// Gadget vertical alignment inside grid. Gadget is instantiated inside cell of the grid.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ImageVerticalAlignmentGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.ImageVerticalAlignmentProperty, true);

        /// <summary>
        /// Generator for Url property.
        /// (Used for internationalization purposes for button gadget type).
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("button", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator UrlGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.UrlProperty, true);

        /// <summary>
        /// Generator for UrlTarget property.
        /// (Used for internationalization purposes for button gadget type).
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("button", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator UrlTargetGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.UrlTargetProperty, true);

        /// <summary>
        /// Generator for LinkActionType property.
        /// (Used for internationalization purposes for button gadget type).
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("button", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator LinkActionTypeGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.LinkActionTypeProperty, true);


        #endregion // Source, Stretch and Tooltip properties generators

        #region Orientation and SeparatorThickness

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("digitalsetterbuttons", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator OrientationGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.OrientationProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("digitalsetterbuttons", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SeparatorThicknessGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.SeparatorThicknessProperty, true);

        #endregion // Orientation and SeparatorThickness

        #region Flow

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("slider", 100)]
        [HmiPropertyDefaultValueGeneratorExport("progressBar", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator FlowGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.FlowProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("slider", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator TrackColorGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.TrackColorProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("slider", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator TrackThicknessGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.TrackThicknessProperty, true);


        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("slider", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ShowTicksGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.ShowTicksProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("slider", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SnapToTicksGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.SnapToTicksProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("slider", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ButtonWidthGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.ButtonWidthProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("progressBar", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator IndicatorColorGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.IndicatorColorProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("popup", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator PopupWidthGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.PopupWidthProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("popup", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator PopupHeightGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.PopupHeightProperty, true);
        #endregion // Flow

        #region Analog Meter

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogMeter", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StaticImageSourceGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.StaticImageSourceProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogMeter", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AnimatedImageSourceGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.AnimatedImageSourceProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogMeter", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MinRotationGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.MinRotationProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogMeter", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MaxRotationGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.MaxRotationProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogMeter", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator InvertGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.ReversedProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogMeter", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AnimatedOverStaticGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.AnimatedOverStaticProperty, true);

        #endregion // Analog Meter

        #region Chart

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("chart", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ChartLegendGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.ChartLegendProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("chart", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ChartTypeGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.ChartTypeProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("chart", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DurationGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.DurationProperty, true);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("chart", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SampleRateGenerator =
            SimplePropertyValueGenerators.FromStyle(GadgetProperties.SampleRateProperty, true);
        #endregion // Chart
    }
}
