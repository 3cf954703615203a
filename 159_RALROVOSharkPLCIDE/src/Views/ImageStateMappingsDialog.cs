/*
 * Dialog for editing state-to-image mappings on top of the shared state-mapping dialog, with
 * ImageStateMappingView rows. It adds three commands that act on the selected row. Select opens a
 * resource picker rooted at the given resources folder and stores the chosen item's reference.
 * Reset asks the optional default-image callback for an image matching the row's value. Clear
 * removes the image. Its validation override checks nothing, and the base's final flag is always
 * passed as true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using ValidationResult = RALROVO.SharkPLC.IDE.Definitions.Validation.ValidationResult;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Views
{
    public class ImageStateMappingsDialog<TMappings, TMapping, TMappingView> : StateMappingsDialogBase<TMappings, ImageStateMapping, ImageStateMappingView>
        where TMappings : StateMappings<ImageStateMapping>, new()
    {
        /// <summary>
        /// Root of the image picker; when it is null, Select and Clear are disabled.
        /// </summary>
        private Item m_ResourcesFolder;
        /// <summary>
        /// Maps a state value to its default image; when it is null, Reset is disabled.
        /// </summary>
        Func<decimal, ItemReference> m_DefaultImageGetter;

        public ImageStateMappingsDialog(TMappings stateMappings, IEnumerable<TypeNumberRangeInfo> typeRanges,
            IEnumerable<StateMappingType> mappingTypes, Func<TMappings, ValidationResult> extraValidationMethod,
            bool isDefaultValueVisible, bool isUnknownValueVisible, Item resourceFolder, Func<decimal, ItemReference> defaultImageGetter = null)
            : base(stateMappings, typeRanges, mappingTypes, extraValidationMethod, isDefaultValueVisible, isUnknownValueVisible, true)
        {
            m_ResourcesFolder = resourceFolder;
            m_DefaultImageGetter = defaultImageGetter;
        }

        protected override void InitializeCommands()
        {
            base.InitializeCommands();

            // Each command pairs an execute lambda with a can-execute lambda that decides whether
            // it is enabled.
            CommandList.AddRange(new[]
                 {
                    new RoutedCommandModel<object>(GraphicStatesMappingDialogCommands.SelectImageSource, async x =>
                    {
                        // Select acts on the first selected row, and its can-execute requires
                        // exactly one selected row.
                        var selectedItem = StateMappings.Where(i => i.IsSelected).FirstOrDefault();
                        if (selectedItem != null && m_ResourcesFolder != null)
                        {
                            // The picker is limited to the resources folder, preselects the row's
                            // current image, allows a single selection and offers two resource
                            // kinds.
                            var imageDialog = SelectHmiResourceDialog.CreateDialog(new[] { m_ResourcesFolder.GetRef() },
                                selectedItem.ImageSource, DataGridSelectionMode.Single, new[]{"hmi_resources_default_image", 
                            "hmi_resources_image"});

                            var result = await imageDialog.ShowAsync(GT._("Select Image"));
                            // Only a result with a value changes the row; the first picked item's
                            // reference becomes the new image.
                            if(result.HasValue)
                                selectedItem.ImageSource = result.Value.FirstOrDefault().GetRefSafe();
                        }

                    }, x => StateMappings.Where(i => i.IsSelected).Count() == 1 && m_ResourcesFolder != null),

                    new RoutedCommandModel<object>(GraphicStatesMappingDialogCommands.ResetImageSource, x =>
                    {
                        var selectedItem = StateMappings.Where(i => i.IsSelected).FirstOrDefault();
                        // Reset's can-execute checks only for the callback, not the selection
                        // count, so with several rows selected only the first is reset.
                        if (selectedItem != null)
                            selectedItem.ImageSource = m_DefaultImageGetter(selectedItem.Value);

                    }, x => HasDefaultImageGetter),

                    new RoutedCommandModel<object>(GraphicStatesMappingDialogCommands.ClearImageSource, x =>
                    {
                        var selectedItem = StateMappings.Where(i => i.IsSelected).FirstOrDefault();
                        if (selectedItem != null)
                        {
                            // Clear is enabled under the same rule as Select: exactly one selected
                            // row and a resources folder.
                            selectedItem.ImageSource = null;
                        }

                    }, x => StateMappings.Where(i => i.IsSelected).Count() == 1 && m_ResourcesFolder != null),

                });
        }

        /// <summary>
        /// The empty override means this dialog reports no mapping errors through this step.
        /// </summary>
        protected override void ValidateStateMappings(TMappings stateMappings)
        {
            // no changes
        }

        /// <summary>
        /// Used as Reset's can-execute condition.
        /// </summary>
        public bool HasDefaultImageGetter => m_DefaultImageGetter != null;
    }
}
