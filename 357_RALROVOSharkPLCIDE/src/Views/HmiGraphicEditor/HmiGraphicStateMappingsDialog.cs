namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Gettext;
    using RALROVO.Core.Utility;
    using RALROVO.SharkPLC.IDE.Definitions.Commands;
    using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
    using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using RALROVO.SharkPLC.IDE.Definitions.Validation;
    using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Views.Dialog;
    using RALROVO.SharkPLC.IDE.Views.Dialog;
    using ValidationResult = RALROVO.SharkPLC.IDE.Definitions.Validation.ValidationResult;

    /// <summary>
    /// Dialog that edits the value-to-state mappings of an HMI graphic. It replaces the base Add
    /// and Remove commands and adds commands that select, reset or clear a state's image and reset
    /// text formatting. TMappings must be one of the three mapping types handled in
    /// GetStateMappings.
    /// </summary>
    public class HmiGraphicStateMappingsDialog<TMappings> : StateMappingsDialogBase<TMappings, HmiGraphicStateMapping, HmiGraphicStateMappingView>
        where TMappings : HmiGraphicStateMappings, new()
    {
        private readonly Item m_ResourcesFolder;
        private readonly Func<decimal, ItemReference> m_DefaultImageGetter = null;
        private readonly Action<HmiGraphicStateMapping> m_Formatter = null;
        private readonly GadgetBase m_FormattingSource = null;

        /// <summary>
        /// Lets bindings know whether the reset-image command is available. The getter can only be
        /// supplied through the constructor.
        /// </summary>
        public bool HasDefaultImageGetter => this.m_DefaultImageGetter != null;

        /// <summary>
        /// The formatting source, default image getter and formatter are optional. Each one left
        /// null disables the related behaviour: formatting reset, image reset and extra formatting,
        /// respectively.
        /// </summary>
        public HmiGraphicStateMappingsDialog(TMappings stateMappings,
                                             IEnumerable<TypeNumberRangeInfo> typeRanges,
                                             IEnumerable<StateMappingType> mappingTypes,
                                             Func<TMappings, ValidationResult> extraValidationMethod,
                                             Boolean isDefaultValueVisible,
                                             Boolean isUnknownValueVisible,
                                             Item resourceFolder,
                                             GadgetBase formattingSource = null,
                                             Func<decimal, ItemReference> defaultImageGetter = null,
                                             Action<HmiGraphicStateMapping> formatter = null)
            : base(stateMappings, typeRanges, mappingTypes, extraValidationMethod, isDefaultValueVisible, isUnknownValueVisible)
        {
            this.m_DefaultImageGetter = defaultImageGetter;
            this.m_FormattingSource = formattingSource;
            this.m_ResourcesFolder = resourceFolder;
            this.m_Formatter = formatter;
        }

        protected override void InitializeCommands()
        {
            base.InitializeCommands();

            // remove Add and Remove commands from CommandList
            var addAndRemoveCommands = this.CommandList.Where(command => ((command as IRoutedCommandAttacheable).Command == StateMappingsDialogCommands.Add) || ((command as IRoutedCommandAttacheable).Command == StateMappingsDialogCommands.Remove)).ToArray();

            // The base Add and Remove entries are removed because replacements bound to the same
            // routed commands are added below. Keeping both would leave two handlers for one
            // command.
            this.CommandList.RemoveRange(addAndRemoveCommands);

            // Add and Remove are disabled for HmiGraphicBoolTPGStateMappings, whose set of states
            // cannot be changed. Their new mappings are also marked as not value-editable.
            this.CommandList.AddRange(new[]
                                      {
                                          new RoutedCommandModel<Object>(StateMappingsDialogCommands.Add,
                                                                         x =>
                                                                         {
                                                                             var nextValue = this.GetNextValue();
                                                                             // A next value that falls outside the type ranges is
                                                                             // replaced by 0, so the new row can still be added.
                                                                             // The validator may then report a duplicate if a
                                                                             // state with value 0 already exists.
                                                                             if (this.CheckValueIsWithinRanges(nextValue)
                                                                                 == false)
                                                                             {
                                                                                 nextValue = 0;
                                                                             }

                                                                             // AndMask starts equal to the value, and Text is the
                                                                             // value as a string, so 5 gives the mask 5 and the
                                                                             // text "5". The font family set here applies only if
                                                                             // the formatting source and formatter below leave it
                                                                             // unchanged.
                                                                             var newMapping =
                                                                                 new HmiGraphicStateMapping
                                                                                 {
                                                                                     AndMask =
                                                                                         (UInt64)
                                                                                         nextValue,
                                                                                     Value
                                                                                         =
                                                                                         nextValue,
                                                                                     Text =
                                                                                         nextValue
                                                                                             .ToString(),
                                                                                     FontFamily =
                                                                                         "Open Sans",
                                                                                 };

                                                                             if (typeof(TMappings)
                                                                                 .Equals(
                                                                                     typeof(HmiGraphicBoolTPGStateMappings)))
                                                                             {
                                                                                 newMapping
                                                                                     .IsValueEditable
                                                                                     = false;
                                                                             }

                                                                             // The text formatting is copied from the formatting
                                                                             // source first, so the optional formatter runs
                                                                             // afterwards and its changes take precedence.
                                                                             HmiGraphicStateMapping
                                                                                 .CopyTextFormatting(
                                                                                     this.m_FormattingSource,
                                                                                     newMapping);

                                                                             if (this.m_Formatter != null)
                                                                             {
                                                                                 this.m_Formatter(
                                                                                     newMapping);
                                                                             }

                                                                             if (this.m_DefaultImageGetter != null)
                                                                             {
                                                                                 newMapping.ImageSource = this.m_DefaultImageGetter(nextValue);
                                                                             }

                                                                             // Value is assigned again after the formatter and
                                                                             // the default image getter have run. Whatever the
                                                                             // formatter wrote to Value is overwritten, so the
                                                                             // mapping always ends up holding nextValue.
                                                                             newMapping.Value =
                                                                                 nextValue;

                                                                             var lastItem = this.StateMappings
                                                                                             .OrderBy(m
                                                                                                          =>
                                                                                                          m.OrderIndex)
                                                                                             .LastOrDefault();
                                                                             // The new row's order index is one past the highest
                                                                             // existing index rather than the count. Indices 0, 1
                                                                             // and 4 give 5. An empty list gives 0.
                                                                             var firstFreeOrderIndex = lastItem == null
                                                                                                           ? 0
                                                                                                           : lastItem
                                                                                                                 .OrderIndex
                                                                                                             + 1;

                                                                             // The selected rows are copied into a list before
                                                                             // they are changed, so the query is not evaluated
                                                                             // while items are being modified. Afterwards only
                                                                             // the new row is selected.
                                                                             this.StateMappings
                                                                                 .Where(i
                                                                                            => i
                                                                                                .IsSelected)
                                                                                 .ToList()
                                                                                 .ForEach(i
                                                                                              =>
                                                                                              {
                                                                                                  i.IsSelected =
                                                                                                      false;
                                                                                              });

                                                                             var newViewModel =
                                                                                 new
                                                                                     HmiGraphicStateMappingView();
                                                                             newViewModel
                                                                                 .InitializeView(newMapping,
                                                                                                 this
                                                                                                     .MappingType,
                                                                                                 firstFreeOrderIndex,
                                                                                                 this
                                                                                                     .IsUnknownValueVisible);

                                                                             this
                                                                                 .StateMappings
                                                                                 .Add(newViewModel);

                                                                             // If no row is the default state, the new row
                                                                             // becomes the default. Adding to an empty list
                                                                             // therefore always produces one default state.
                                                                             if (this
                                                                                     .StateMappings
                                                                                     .FirstOrDefault(m
                                                                                                         =>
                                                                                                         m
                                                                                                             .IsDefaultState)
                                                                                 == null)
                                                                             {
                                                                                 newViewModel
                                                                                         .IsDefaultState
                                                                                     = true;
                                                                             }

                                                                             // The grid's selected item and scroll target are set
                                                                             // to the new row before its IsSelected flag, so the
                                                                             // view shows and highlights the same row.
                                                                             this
                                                                                     .SelectedItem
                                                                                 =
                                                                                 newViewModel;
                                                                             this.ScrollIntoView
                                                                                 = newViewModel;

                                                                             newViewModel
                                                                                     .IsSelected
                                                                                 = true;
                                                                         },
                                                                         x => typeof(TMappings).Equals(typeof(HmiGraphicBoolTPGStateMappings)) == false),
                                          new RoutedCommandModel<Object>(StateMappingsDialogCommands.Remove,
                                                                         x =>
                                                                         {
                                                                             var selectedItems = this.StateMappings.Where(i => i.IsSelected).ToArray();
                                                                             // First() needs at least one selected row. The
                                                                             // CanExecute condition of this command allows it to
                                                                             // run only when a row is selected.
                                                                             var firstRemovedItemIndex = selectedItems.OrderBy(i => i.OrderIndex).First().OrderIndex;

                                                                             this.StateMappings.RemoveRange(selectedItems);

                                                                             // After removal, the selection moves to the row that
                                                                             // now follows the removed block, which is the lowest
                                                                             // remaining order index at or above the first
                                                                             // removed one. If the removed rows were at the end,
                                                                             // the last row is selected instead. If the list
                                                                             // becomes empty, null is selected.
                                                                             var newSelection = this.StateMappings.Where(i => i.OrderIndex >= firstRemovedItemIndex)
                                                                                                    .OrderBy(i => i.OrderIndex)
                                                                                                    .FirstOrDefault();

                                                                             if (newSelection == null)
                                                                             {
                                                                                 newSelection = this.StateMappings.OrderBy(i => i.OrderIndex).LastOrDefault();
                                                                             }

                                                                             this.SelectedItem = newSelection;

                                                                             this.ScrollIntoView = newSelection;
                                                                         },
                                                                         x => (this.StateMappings.Any(i => i.IsSelected) == false) == false
                                                                              && (typeof(TMappings).Equals(typeof(HmiGraphicBoolTPGStateMappings)) == false) == true),
                                          new RoutedCommandModel<Object>(GraphicStatesMappingDialogCommands.SelectImageSource,
                                                                         async x =>
                                                                         {
                                                                             // The CanExecute condition requires exactly one
                                                                             // selected row and a resources folder. The null
                                                                             // checks here are repeated for the asynchronous
                                                                             // call.
                                                                             var map = this.StateMappings.FirstOrDefault(i => i.IsSelected);
                                                                             var folder = this.m_ResourcesFolder;


                                                                             if (map != null && folder != null)
                                                                             {
                                                                                 // The picker is limited to the resources folder,
                                                                                 // opens with the current image preselected and
                                                                                 // allows only single selection.
                                                                                 var result = await SelectHmiResourceDialog.CreateDialog(new [] {folder.GetRef()}, map.ImageSource, DataGridSelectionMode.Single, new[] { "hmi_resources_default_image", "hmi_resources_image" }).ShowAsync(GT._("Select Image"));
                                                                                 if (result.HasValue)
                                                                                 {
                                                                                     // In single-selection mode only the first chosen
                                                                                     // item is taken. The image changes only when the
                                                                                     // dialog returns a value.
                                                                                     map.ImageSource = result.Value.FirstOrDefault().GetRefSafe();
                                                                                 }
                                                                             }
                                                                         },
                                                                         x => (this.StateMappings.Where(i => i.IsSelected).Count() == 1) && (this.m_ResourcesFolder != null)),
                                          new RoutedCommandModel<Object>(GraphicStatesMappingDialogCommands.ResetImageSource,
                                                                         x =>
                                                                         {
                                                                             var map = this.StateMappings.Where(i => i.IsSelected).FirstOrDefault();

                                                                             if (map != null)
                                                                             {
                                                                                 // The default image getter is called without a null
                                                                                 // check. The command can run only when
                                                                                 // HasDefaultImageGetter is true. The reset uses the
                                                                                 // row's current value, so it reflects any edits to
                                                                                 // the value.
                                                                                 map.ImageSource = this.m_DefaultImageGetter(map.Value);
                                                                             }
                                                                         },
                                                                         x => this.HasDefaultImageGetter),
                                          new RoutedCommandModel<Object>(GraphicStatesMappingDialogCommands.ClearImageSource,
                                                                         x =>
                                                                         {
                                                                             var map = this.StateMappings.Where(i => i.IsSelected).FirstOrDefault();

                                                                             if (map != null)
                                                                             {
                                                                                 // Clearing stores null, which leaves the state with
                                                                                 // no image, unlike a reset.
                                                                                 map.ImageSource = null;
                                                                             }
                                                                         },
                                                                         x =>
                                                                             (this.StateMappings.Where(i => i.IsSelected).Count() == 1) && (this.m_ResourcesFolder != null)),
                                          new RoutedCommandModel<Object>(GraphicStatesMappingDialogCommands.ResetAllTextFormatting,
                                                                         x =>
                                                                         {
                                                                             // The mappings are rebuilt from the current views so
                                                                             // formatting can be applied to model objects. The
                                                                             // selection is saved by order index because the
                                                                             // views are replaced below.
                                                                             var mappings = this.GetStateMappings(this.StateMappings.Select(view => view.GetStateMapping()));
                                                                             var selected = this.StateMappings.Where(view => view.IsSelected).Select(view => view.OrderIndex).ToList();

                                                                             // The formatting source is applied to every mapping
                                                                             // first, and the optional formatter runs after it,
                                                                             // in the same order as for a newly added state.
                                                                             HmiGraphicStateMappings.CopyTextFormatting(this.m_FormattingSource, mappings);

                                                                             if (this.m_Formatter != null)
                                                                             {
                                                                                 foreach (var map in mappings)
                                                                                 {
                                                                                     this.m_Formatter(map);
                                                                                 }
                                                                             }

                                                                             // All existing views are removed before the
                                                                             // regenerated ones are added. This avoids keeping
                                                                             // views that refer to the old mapping objects.
                                                                             while (this.StateMappings.Count > 0)
                                                                             {
                                                                                 this.StateMappings.RemoveAt(0);
                                                                             }

                                                                             // The regenerated views receive order indices by
                                                                             // position starting at 0, which the saved indices
                                                                             // are matched against.
                                                                             this.StateMappings.AddRange(this.GetStateMappingViews(mappings));

                                                                             foreach (var view in this.StateMappings.Where(view => selected.Contains(view.OrderIndex)))
                                                                             {
                                                                                 // The new views are not yet loaded, so selection is
                                                                                 // restored through SelectOnLoad instead of
                                                                                 // IsSelected.
                                                                                 view.SelectOnLoad = true;
                                                                             }
                                                                         },
                                                                         x => this.StateMappings.Any()
                                                                              && this.m_FormattingSource != null),
                                      }
                                     );
        }

        /// <summary>
        /// Every validation error sets a message, clears HasResult and resets Result to its
        /// default, so the dialog cannot return invalid mappings. A null error info leaves the
        /// result untouched.
        /// </summary>
        protected override void ValidateStateMappings(TMappings stateMappings)
        {
            var errorInfo = GraphicStatesMappingValidator.Current.Validate(stateMappings, this.TypeRanges);

            if (errorInfo != null)
            {
                switch (errorInfo.Kind)
                {
                    case StateMappingsErrorKind.Duplicity:
                    {
                        this.ErrorMessage = GT._("{0} mappings have the same value: {1}").Format(errorInfo.DuplicityCount.Value, errorInfo.Value);
                        this.HasResult = false;
                        this.Result = default;
                        return;
                    }
                    case StateMappingsErrorKind.ValueOutOfRange:
                    {
                        this.ErrorMessage = GT._("Value {0} is out of range. Valid values of type '{1}' are from {2} to {3}.").Format(errorInfo.Value, errorInfo.TypeName.Value, errorInfo.MinValue, errorInfo.MaxValue);
                        this.HasResult = false;
                        this.Result = default;
                        return;
                    }
                    case StateMappingsErrorKind.DuplicatedTextDecimal:
                    {
                        // For duplicated decimal texts the validator supplies the full message
                        // text, and only the first one is shown.
                        this.ErrorMessage = errorInfo.DuplicitiesTexts.First();
                        this.HasResult = false;
                        this.Result = default;
                        return;
                    }
                    case StateMappingsErrorKind.DecimalSymbolNonDecimalVariable:
                    {
                        // The first text reported by the validator is inserted into the message as
                        // the offending value.
                        this.ErrorMessage = GT._("Only non-decimal values are allowed for non-decimal variables ({0}).").Format(errorInfo.DuplicitiesTexts.First());
                        this.HasResult = false;
                        this.Result = default;
                        return;
                    }
                    default:
                        // Each new StateMappingsErrorKind needs its own case here, otherwise
                        // validation throws.
                        throw new Exception("Unknown error type: " + errorInfo.Kind);
                }
            }
        }

        protected override IEnumerable<HmiGraphicStateMappingView> GetStateMappingViews(TMappings stateMappings)
        {
            // The local iterator is lazy. Each enumeration of the result creates new view objects
            // with indices starting again from 0.
            IEnumerable<HmiGraphicStateMappingView> Generator()
            {
                // When no mappings are given, the default mappings are shown, and their mapping
                // type is used for the views.
                var source = stateMappings ?? HmiGraphicStateMappings.Default;
                Int32 index = 0;
                foreach (var mapping in source)
                {
                    var viewModel = new HmiGraphicStateMappingView();

                    viewModel.InitializeView(mapping,
                                             source.MappingType,
                                             index++,
                                             this.IsUnknownValueVisible);

                    yield return viewModel;
                }
            }

            return Generator();
        }

        /// <summary>
        /// A null sequence is treated as an empty one, so an empty mappings object is created.
        /// </summary>
        protected override TMappings GetStateMappings(IEnumerable<HmiGraphicStateMapping> mappings)
        {
            mappings = mappings ?? Enumerable.Empty<HmiGraphicStateMapping>();

            // Types are matched exactly, so a subclass of one of these types does not match and
            // reaches the exception below.
            if (typeof(TMappings).Equals(typeof(HmiGraphicStateMappings)))
            {
                return new HmiGraphicStateMappings(this.MappingType, mappings) as TMappings;
            }
            else if (typeof(TMappings).Equals(typeof(HmiGraphicBoolTPGStateMappings)))
            {
                return new HmiGraphicBoolTPGStateMappings(mappings) as TMappings;
            }
            else if (typeof(TMappings).Equals(typeof(HmiGraphicIntTPGStateMappings)))
            {
                return new HmiGraphicIntTPGStateMappings(mappings) as TMappings;
            }
            else
            {
                throw new InvalidTimeZoneException($"Unknown type of HmiGraphicStateMappings: {typeof(TMappings).FullName}");
            }
        }
    }
}
