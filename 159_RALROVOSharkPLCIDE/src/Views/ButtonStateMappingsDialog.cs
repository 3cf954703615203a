using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Views.Dialog;
using RALROVO.SharkPLC.IDE.Hmi.Base;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog;
using RALROVO.SharkPLC.IDE.ValueEditors.Base;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// Represents push buttons, value list buttons and switch <see cref="StateMappings"/> edit dialog view with <see cref="ButtonStateMappingView"/>
    /// </summary>
    /// <typeparam name="TMappings">State mapping data model</typeparam>
    /// <typeparam name="TMapping">State mapping data model element</typeparam>
    /// <typeparam name="TMappingView">State mapping UI model</typeparam>
    public class ButtonStateMappingsDialog<TMappings, TMapping, TMappingView> : StateMappingsDialogBase<TMappings, ButtonStateMapping, ButtonStateMappingView> where TMappings : StateMappings<ButtonStateMapping>, new()
    {
        private Item m_ResourcesFolder;
        private Func<decimal, ItemReference> m_DefaultImageGetter;

        /// <summary>
        /// Does the dialog have the possibility to set mapping to default image
        /// </summary>
        /// <remarks>Used to enable / disable button and image context menu item</remarks>
        public bool HasDefaultImageGetter
        {
            get { return m_DefaultImageGetter != null; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ButtonStateMappingsDialog{TMappings,TMapping,TMappingView}"/> class.
        /// </summary>
        /// <param name="stateMappings">State mappings model.</param>
        /// <param name="typeRanges">User defined type definitions. Typically used for enums</param>
        /// <param name="mappingTypes">Collection of state mapping types</param>
        /// <param name="extraValidationMethod">Extra validation method invoked in additional to model validation</param>
        /// <param name="isDefaultValueVisible">Is default value visible.</param>
        /// <param name="isUnknownValueVisible">Is unknown value visible.</param>
        /// <param name="resourceFolder">Currently opened project resource folder</param>
        public ButtonStateMappingsDialog(TMappings stateMappings, IEnumerable<TypeNumberRangeInfo> typeRanges, IEnumerable<StateMappingType> mappingTypes, Func<TMappings, ValidationResult> extraValidationMethod, bool isDefaultValueVisible, bool isUnknownValueVisible, Item resourceFolder, Func<decimal, ItemReference> defaultImageGetter = null)
            : base(stateMappings, typeRanges, mappingTypes, extraValidationMethod, isDefaultValueVisible, isUnknownValueVisible, true) // Push buttons always need text
        {
            m_ResourcesFolder = resourceFolder;
            m_DefaultImageGetter = defaultImageGetter;
        }

        protected override void InitializeCommands()
        {
            base.InitializeCommands();

            CommandList.AddRange(new ICommand[]
            {
                new RoutedCommandModel<object>(GraphicStatesMappingDialogCommands.SelectImageSource, SelectImageSource, x => StateMappings.Count(i => i.IsSelected) == 1 && m_ResourcesFolder != null),
                new RoutedCommandModel<object>(GraphicStatesMappingDialogCommands.ResetImageSource, x =>
                {
                    // Only the first selected mapping is reset; the getter maps the state's value
                    // to its default image reference.
                    var selectedItem = StateMappings.Where(i => i.IsSelected).FirstOrDefault();
                    // The command is enabled only when a default image getter exists, so the
                    // getter is not null here.
                    if(selectedItem is not null) selectedItem.ImageSource = m_DefaultImageGetter(selectedItem.Value);
                }, x => HasDefaultImageGetter),
                new RoutedCommandModel<object>(GraphicStatesMappingDialogCommands.ClearImageSource, x =>
                    {
                        var selectedItem = StateMappings.Where(i => i.IsSelected).FirstOrDefault();
                        if (selectedItem is not null)
                        {
                            selectedItem.ImageSource = null;
                        }
                    },x => StateMappings.Count(i => i.IsSelected) == 1 && m_ResourcesFolder != null)
            });
        }

        /// <summary>
        /// async void because it is a command handler; the selection is read before the await, so
        /// the chosen image goes to the mapping selected when the dialog opened.
        /// </summary>
        private async void SelectImageSource(object x)
        {
            var selectedItem = StateMappings.Where(i => i.IsSelected).FirstOrDefault();
            // Mirrors the command's enabled check, since the handler can still be invoked when
            // nothing is selected or there is no resources folder.
            if (selectedItem is null || m_ResourcesFolder is null) return;

            var dialog = SelectHmiResourceDialog.CreateDialog(new[] { m_ResourcesFolder.GetRef() }, selectedItem.ImageSource, System.Windows.Controls.DataGridSelectionMode.Single, "hmi_resources_default_image", "hmi_resources_image");
            var dialogOptions = await dialog.ShowAsync(GT._("Select Image"));

            // A cancelled dialog has no value and leaves the image unchanged; an empty result sets
            // the image to null.
            if (dialogOptions.HasValue)
                selectedItem.ImageSource = dialogOptions.Value.FirstOrDefault().GetRefSafe();
        }

        /// <summary>
        /// Left empty, so no extra per-mapping validation runs in this dialog.
        /// </summary>
        protected override void ValidateStateMappings(TMappings stateMappings)
        {
        }
    }
}
