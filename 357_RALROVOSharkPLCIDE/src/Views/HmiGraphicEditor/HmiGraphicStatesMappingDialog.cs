/*
 * Drives a dialog for editing the list of HMI graphic state mappings, where each state pairs a
 * value with text formatting and an image. Callers build it through Create, which falls back to
 * the default mappings when none are supplied. Each row is wrapped in a HmiGraphicStateMappingView
 * that carries an order index, a selection flag and a default flag. The command handlers edit that
 * view collection. GetStateMappings turns the views back into the concrete mappings type chosen by
 * TMappings, and ValidateStateMappings turns validator errors into a message that clears the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using Microsoft.Practices.Composite;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// Generic over the mappings collection type. Several handlers branch on the exact runtime type
    /// of TMappings: for the alarm and bool TPG types, rows cannot be added or removed.
    /// </summary>
    public class HmiGraphicStatesMappingDialog<TMappings> : StateMappingsDialogBase<TMappings, HmiGraphicStateMapping, HmiGraphicStateMappingView>
        where TMappings : HmiGraphicStateMappings
    {
        private static readonly string m_ImageFileDialogFilter = "@" + GT._("Image Files") + "|*" + string.Join(";*", ImageView.AllowedImageExtensions) + "|" + GT._("All Files") + "|*.*";
        private readonly Item m_ResourcesFolder;
        /// <summary>
        /// Maps a state value to its default image reference. When it is null, the Add handler
        /// assigns no image and the reset-image command stays disabled.
        /// </summary>
        private readonly Func<decimal, ItemReference> m_DefaultImage;
        /// <summary>
        /// Optional per-mapping hook that runs after the formatting has been copied from
        /// m_FormattingSource, so whatever it sets overrides the copied values.
        /// </summary>
        private readonly Action<HmiGraphicStateMapping> m_Formatter;
        /// <summary>
        /// Source of the text formatting copied into new rows and into every row on reset-all. When
        /// it is null, the reset-all command is disabled.
        /// </summary>
        private readonly GadgetBase m_FormattingSource;
        private readonly TMappings m_DefaultMappings;
        /// <summary>
        /// Font family names come from the template manager, not from the mappings themselves.
        /// </summary>
        public IEnumerable<string> Fonts => HmiGraphicTemplateManager.Current.FontFamilyNames;

        public bool HasDefaultImage => m_DefaultImage != null;

        /// <summary>
        /// Private, so instances come only from Create, which resolves a null stateMappings first.
        /// </summary>
        private HmiGraphicStatesMappingDialog(Type[] types, TMappings stateMappings,
            Func<TMappings, ValidationResult> extraValidationMethod,
            Item resourceFolder,
            GadgetBase formattingSource = null,
            Func<decimal, ItemReference> defaultImage = null,
            TMappings defaultMappings = null,
            Action<HmiGraphicStateMapping> formatter = null)
            : base(types, stateMappings, extraValidationMethod)
        {
            // Rejects a null type array. The base constructor has already received the same value
            // by this point.
            if (types == null)
                throw new ArgumentNullException();

            m_DefaultMappings = defaultMappings;
            m_DefaultImage = defaultImage;
            m_FormattingSource = formattingSource;
            m_ResourcesFolder = resourceFolder;
            m_Formatter = formatter;
        }

        public static HmiGraphicStatesMappingDialog<TMappings> Create(
            Type[] types, TMappings stateMappings,
            Func<TMappings, ValidationResult> extraValidationMethod,
            Item resourceFolder,
            TMappings defaultMappings,
            GadgetBase formattingSource = null,
            Func<decimal, ItemReference> defaultImage = null,
            Action<HmiGraphicStateMapping> formatter = null)
        {
            // A null input falls back to defaultMappings, so the dialog opens with the defaults
            // rather than with an empty list.
            if (stateMappings == null)
                stateMappings = defaultMappings;

            return new HmiGraphicStatesMappingDialog<TMappings>(types, stateMappings, extraValidationMethod, resourceFolder, formattingSource, defaultImage, defaultMappings, formatter);
        }

        protected override void InitializeCommands()
        {
            base.InitializeCommands();
            CommandList.AddRange
            (
                new RoutedCommandModel<object>(StateMappingsDialogCommands.Add, x =>
                
                {
                    // NextValue comes from the base class. If it falls outside the allowed ranges,
                    // the new row starts at zero instead.
                    var nextValue = NextValue;
                    if (!CheckValueIsWithinRanges(nextValue))
                        nextValue = decimal.Zero;

                    // The row's initial text is the value itself; for example, value 3 gets the
                    // text "3".
                    var mapping = new HmiGraphicStateMapping(nextValue.ToString(), nextValue, null);

                    // For the alarm and bool TPG mapping types, the value of a new row is locked
                    // so it cannot be edited.
                    if (typeof(TMappings).Equals(typeof(HmiGraphicAlarmStateMappings)) ||
                        typeof(TMappings).Equals(typeof(HmiGraphicBoolTPGStateMappings))
                        )
                        mapping.IsValueEditable = false;

                    // Order matters here. Shared formatting goes in first, then the formatter hook
                    // can override it, then the default image is chosen from the value.
                    HmiGraphicStateMapping.CopyTextFormatting(m_FormattingSource, mapping);

                    m_Formatter?.Invoke(mapping);

                    if (m_DefaultImage != null)
                        mapping.ImageSource = m_DefaultImage(nextValue);

                    mapping.Value = nextValue;
                    // The new row goes after the highest existing order index. With rows at
                    // indices 0, 1 and 4 it gets 5, and in an empty list it gets 0.
                    var lastState = Mappings.OrderBy(m => m.OrderIndex).LastOrDefault();
                    var nextValueOrder = lastState == null ? 0 : lastState.OrderIndex + 1;
                    // Clears every existing selection so the new row ends up as the only selected
                    // one.
                    Mappings.Where(i => i.IsSelected).ToList().ForEach(i =>
                    {
                        i.IsSelected = false;
                    });
                    var view = new HmiGraphicStateMappingView(mapping, nextValueOrder);
                    Mappings.Add(view);

                    // The first row added to a list with no default becomes the default, so a
                    // non-empty list keeps a default state when rows are added.
                    if (Mappings.FirstOrDefault(m => m.IsDefault) == null)
                    {
                        view.IsDefault = true;
                    }

                    SelectedItem = view;
                    ScrollIntoView = view;
                    view.IsSelected = true;
                }
                , x => !typeof(TMappings).Equals(typeof(HmiGraphicAlarmStateMappings)) && !typeof(TMappings).Equals(typeof(HmiGraphicBoolTPGStateMappings))),

                new RoutedCommandModel<object>(StateMappingsDialogCommands.Remove, x =>
                {
                    var removedItems = Mappings.Where(i => i.IsSelected).ToArray();
                    // First() is reached only while at least one row is selected, because the
                    // canExecute predicate requires it.
                    var firstRemovedItemIndex = removedItems.OrderBy(i => i.OrderIndex).First().OrderIndex;
                    Mappings.RemoveRange(removedItems);
                    // Selection moves to the row that now sits at or after the lowest removed
                    // index. For example, with indices 0 to 4, removing 1 and 3 selects 2.
                    // Removing 3 and 4 leaves nothing at 3 or above, so the last remaining row is
                    // selected instead.
                    var itemOnRemovedIndex = Mappings.Where(i => i.OrderIndex >= firstRemovedItemIndex).OrderBy(i => i.OrderIndex).FirstOrDefault();
                    if (itemOnRemovedIndex == null)
                        itemOnRemovedIndex = Mappings.OrderBy(i => i.OrderIndex).LastOrDefault();
                    SelectedItem = itemOnRemovedIndex;
                    ScrollIntoView = itemOnRemovedIndex;
                }, x => Mappings.Any(i => i.IsSelected) && !typeof(TMappings).Equals(typeof(HmiGraphicAlarmStateMappings)) && !typeof(TMappings).Equals(typeof(HmiGraphicBoolTPGStateMappings))),

                new RoutedCommandModel<object>(GraphicStatesMappingDialogCommands.SelectImageSource, async x =>
                {
                    var model = Mappings.FirstOrDefault(i => i.IsSelected);
                    if (model != null && m_ResourcesFolder != null)
                    {
                        // Opens the resource picker rooted at the resources folder, with the
                        // current image preselected and single selection. It is limited to the two
                        // named resource kinds.
                        var selected = await SelectHmiResourceDialog.CreateDialog(new[] {m_ResourcesFolder.GetRef()}, model.ImageSource,
                            System.Windows.Controls.DataGridSelectionMode.Single,
                            new[] { "hmi_resources_default_image", "hmi_resources_image" }).ShowAsync(GT._("Select Image"));
                        // A dialog closed without a result leaves the image unchanged. Otherwise
                        // the first chosen resource replaces it.
                        if (selected.HasValue)
                            model.ImageSource = selected.Value.FirstOrDefault().GetRefSafe();
                    }
                }, x => Mappings.Count(i => i.IsSelected) == 1 && m_ResourcesFolder != null),

                new RoutedCommandModel<object>(GraphicStatesMappingDialogCommands.ResetImageSource, x =>
                    {
                        var model = Mappings.FirstOrDefault(i => i.IsSelected);
                        if (model != null)
                        {
                            // m_DefaultImage is non-null here because the command runs only when
                            // HasDefaultImage is true. Only the first selected row is reset, using
                            // the image for its own value.
                            model.ImageSource = m_DefaultImage(model.Value);
                        }
                    }, x => HasDefaultImage),

                new RoutedCommandModel<object>(GraphicStatesMappingDialogCommands.ClearImageSource, x =>
                {
                    var model = Mappings.FirstOrDefault(i => i.IsSelected);
                    if (model != null)
                    {
                        // Clearing leaves the row with no image, unlike reset, which restores the
                        // default image for its value.
                        model.ImageSource = null;
                    }
                }, x => Mappings.Count(i => i.IsSelected) == 1 && m_ResourcesFolder != null),

                new RoutedCommandModel<object>(GraphicStatesMappingDialogCommands.ResetAllTextFormatting, x =>
                {
                    // Rebuilds the mappings from the current views. GetStateMappings also records
                    // which row is the default, so the default survives the rebuild.
                    var mappings = GetStateMappings(Mappings.Select(view => view.GetStateMapping()));
                    // The view objects are about to be replaced, so the selection is remembered by
                    // order index rather than by reference.
                    var selected = Mappings.Where(view => view.IsSelected).Select(view => view.OrderIndex).ToList();

                    HmiGraphicStateMappings.CopyTextFormatting(m_FormattingSource, mappings);
                    if (m_Formatter != null)
                    {
                        foreach (var mapping in mappings)
                        {
                            m_Formatter(mapping);
                        }
                    }

                    // Clears the collection one item at a time and then refills it with freshly
                    // built views carrying the new formatting.
                    while (Mappings.Count > 0)
                        Mappings.RemoveAt(0);

                    Mappings.AddRange(GetStateMappingViews(mappings));

                    // The rebuilt views are numbered 0, 1, 2 and so on in sequence, and the
                    // remembered indices are matched against those numbers. Rows are flagged to
                    // select on load instead of being selected directly.
                    foreach (var item in Mappings.Where(view => selected.Contains(view.OrderIndex)))
                    {
                        item.SelectOnLoad = true;
                    }
                }, x => Mappings.Any() && m_FormattingSource != null)
            );
        }

        protected override void ValidateStateMappings(TMappings stateMappings)
        {
            // Only the first error reported by the validator is shown. If there is no error, the
            // message and result are left untouched.
            var error = GraphicStatesMappingValidator.Current.Validate(stateMappings, VariableTypes);
            if (error != null)
            {
                switch (error.Kind)
                {
                    case StateMappingsErrorKind.DuplicateValue:
                        {
                            // For example, three rows that all use value 5 produce a message
                            // saying 3 mappings share value 5. Every handled error clears
                            // HasResult and Result, so the dialog cannot be confirmed.
                            ErrorMessage = GT._("{0} mappings have the same value: {1}").Format(error.DuplicityCount.Value, error.Value);
                            HasResult = false;
                            Result = default;
                            return;
                        }
                    case StateMappingsErrorKind.OutOfRange:
                        {
                            ErrorMessage = GT._("Value {0} is out of range. Valid values of type '{1}' are from {2} to {3}.")
                                .Format(error.Value, error.Type.NameIdentifier.Value, error.MinValue, error.MaxValue);
                            HasResult = false;
                            Result = default;
                            return;
                        }
                    case StateMappingsErrorKind.Invalid:
                        {
                            ErrorMessage = error.DuplicitiesTexts.First();
                            HasResult = false;
                            Result = default;
                            return;
                        }
                    case StateMappingsErrorKind.DecimalForNonDecimal:
                        {
                            ErrorMessage = GT._("Only non-decimal values are allowed for non-decimal variables ({0}).")
                                .Format(error.DuplicitiesTexts.First());
                            HasResult = false;
                            Result = default;
                            return;
                        }
                    default:
                        // Any error kind not listed above stops the dialog with an exception
                        // instead of showing a message.
                        throw new Exception("Unknown error type: " + error.Kind);
                }
            }
        }

        protected override IEnumerable<HmiGraphicStateMappingView> GetStateMappingViews(TMappings stateMappings)
        {
            // A null collection falls back to HmiGraphicStateMappings.Default.
            var mappings = stateMappings ?? HmiGraphicStateMappings.Default;
            decimal? defaultState = mappings.DefaultState;
            int index = 0;
            foreach (var mapping in mappings)
                yield return new HmiGraphicStateMappingView(mapping, index++, mapping.Value == defaultState.GetValueOrDefault() && defaultState.HasValue
                        ? !(defaultState = null).HasValue
                        : false);
        }

        protected override TMappings GetStateMappings(IEnumerable<HmiGraphicStateMapping> mappings)
        {
            mappings = mappings ?? Enumerable.Empty<HmiGraphicStateMapping>();
            var result = default(TMappings);

            // Picks the constructor by the exact TMappings type. A subclass that is not listed
            // here falls through to the exception.
            if (typeof(TMappings).Equals(typeof(HmiGraphicStateMappings)))
            {
                result = new HmiGraphicStateMappings(mappings) as TMappings;
            }
            else if (typeof(TMappings).Equals(typeof(HmiGraphicAlarmStateMappings)))
            {
                result = new HmiGraphicAlarmStateMappings(mappings) as TMappings;
            }
            else if (typeof(TMappings).Equals(typeof(HmiGraphicBoolTPGStateMappings)))
            {
                result = new HmiGraphicBoolTPGStateMappings(mappings) as TMappings;
            }
            else if (typeof(TMappings).Equals(typeof(HmiGraphicIntTPGStateMappings)))
            {
                result = new HmiGraphicIntTPGStateMappings(mappings) as TMappings;
            }
            else
            {
                throw new InvalidTimeZoneException(string.Format("Unknown type of HmiGraphicStateMappings: {0}", typeof(TMappings).FullName));
            }

            // The first view flagged as default supplies DefaultState. If no row is flagged,
            // DefaultState is set to -1.
            HmiGraphicStateMappingView defaultState = Mappings.FirstOrDefault(m => m.IsDefault);
            if (defaultState != null)
                result.DefaultState = defaultState.Value;
            else
                result.DefaultState = -1;

            return result;
        }
    }
}
