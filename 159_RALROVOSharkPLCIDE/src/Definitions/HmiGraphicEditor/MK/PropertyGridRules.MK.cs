#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;

using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.IDE.Views;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    /// <summary>
    /// Contains all property grid rules for the graphic editor,
    /// instantiated by the PropertyGridRuleLoader dynamically by
    /// discovering the enclosing type name
    /// </summary>
    static partial class PropertyGridRules
    {
        #region type GadgetRulesGenerator

        /// <summary>
        /// Implements all gadget specific property grid rules for the graphic editor,
        /// instantiated by the PropertyGridRuleLoader dynamically by discovering the enclosing type name.
        /// </summary>
        internal partial class GadgetRulesGenerator : SimplePropertyGridRulesGenerator
        {
            #region Image > EwMkProperty group

            /////////////////////////////////////////////////////////////////
            /// Image Group

            #region ImageStateMappings

            /// <summary>
            /// Stores the image state mappings on the target.
            /// </summary>
            /// <param name="wrappedItem"></param>
            /// <param name="result"></param>
            [ComputedPropertyValue(EwMkGadgetProperties.ImageStateMappingsPropertyName)]
            void ImageStateMappingsComputed(
                object wrappedItem,
                StateMappings<ImageStateMapping> result)
            {
                // Update property grid target with computed project default value but inheritance flag auto-resolve
                SetPropertyValueWithInheritance(
                    wrappedItem,
                    EwMkGadgetProperties.ImageStateMappingsProperty,
                    result);
            }

            /// <summary>
            /// Returns the image state mappings of the graphic gig input
            /// as a multi-level list of display library images for
            /// the individual states.
            /// </summary>
            /// <param name="ut"></param>
            /// <returns></returns>
            [ExpandableObjectDisplayName]
            [Editor(EwMkGadgetProperties.ImageStateMappingsPropertyName)]
            StateMappings<ImageStateMapping> AlsoGetImageStateMappings(object ut)
            {
                // The editor shows the stored mappings; changes come back only through the dialog
                // result handler.
                return EwMkGadgetProperties.ImageStateMappingsProperty.Get(ut);
            }

            /// <summary>
            /// Defines whether the image state mappings are available
            /// and whether or not the editor can be enabled.
            /// </summary>
            /// <param name="states"></param>
            /// <returns></returns>
            [LinkSensitivity(EwMkGadgetProperties.ImageStateMappingsPropertyName)]
            bool ImageStateMappingsSensitivity(StateMappings<ImageStateMapping> states)
            {
                // A null mapping set disables the editor link, so the dialog cannot open without
                // mappings to edit.
                return (states != null);
            }

            /// <summary>
            /// Applies the image state mappings dialog result.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="rules"></param>
            /// <param name="result"></param>
            [EditorDialogResult(EwMkGadgetProperties.ImageStateMappingsPropertyName)]
            void ImageStateMappingsResult(
                object obj,
                SimplePropertyGridRules<StateMappings<ImageStateMapping>> rules,
                StateMappings<ImageStateMapping> result)
            {
                // Update property grid target with local property value
                SetPropertyValueWithInheritance(
                    obj,
                    EwMkGadgetProperties.ImageStateMappingsProperty,
                    result);
            }

            /// <summary>
            /// Allows for additional view adjustements.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="rules"></param>
            [EditorVisibility(EwMkGadgetProperties.ImageStateMappingsPropertyName)]
            void ImageStateMappingsVisibility(object obj,
                SimplePropertyGridRules<StateMappings<ImageStateMapping>> rules)
            {
            }

            #endregion

            #endregion

            #region Button > EwMkProperty group

            /////////////////////////////////////////////////////////////////
            /// Button Group

            #region ButtonStateMappings

            /// <summary>
            /// Stores the button state mappings on the target.
            /// </summary>
            /// <param name="wrappedItem"></param>
            /// <param name="result"></param>
            [ComputedPropertyValue(EwMkGadgetProperties.ButtonStateMappingsPropertyName)]
            void ButtonStateMappingsComputed(
                object wrappedItem,
                StateMappings<ButtonStateMapping> result)
            {
                // Update property grid target with computed project default value but inheritance flag auto-resolve
                SetPropertyValueWithInheritance(
                    wrappedItem,
                    EwMkGadgetProperties.ButtonStateMappingsProperty,
                    result);
            }

            /// <summary>
            /// Returns the button state mappings of the LcButton
            /// graphic gig input as a multi-level list of display
            /// library images for the individual states.
            /// </summary>
            /// <param name="ut"></param>
            /// <returns></returns>
            [ExpandableObjectDisplayName]
            [Editor(EwMkGadgetProperties.ButtonStateMappingsPropertyName)]
            StateMappings<ButtonStateMapping> AlsoGetButtonStateMappings(object ut)
            {
                // Reads the stored button mappings for display; writes go through
                // ButtonStateMappingsResult.
                return EwMkGadgetProperties.ButtonStateMappingsProperty.Get(ut);
            }

            /// <summary>
            /// Defines whether the button state mappings are available
            /// and whether or not the editor can be enabled.
            /// </summary>
            /// <param name="states"></param>
            /// <returns></returns>
            [LinkSensitivity(EwMkGadgetProperties.ButtonStateMappingsPropertyName)]
            bool ButtonStateMappingsSensitivity(StateMappings<ButtonStateMapping> states)
            {
                // A null mapping set disables the editor link for button mappings.
                return (states != null);
            }

            /// <summary>
            /// Applies the button state mappings dialog result.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="rules"></param>
            /// <param name="result"></param>
            [EditorDialogResult(EwMkGadgetProperties.ButtonStateMappingsPropertyName)]
            void ButtonStateMappingsResult(
                object obj,
                SimplePropertyGridRules<StateMappings<ButtonStateMapping>> rules,
                StateMappings<ButtonStateMapping> result)
            {
                // Update property grid target with local property value
                SetPropertyValueWithInheritance(
                    obj,
                    EwMkGadgetProperties.ButtonStateMappingsProperty,
                    result);
            }

            /// <summary>
            /// Allows for additional view adjustements.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="rules"></param>
            [EditorVisibility(EwMkGadgetProperties.ButtonStateMappingsPropertyName)]
            void ButtonStateMappingsVisibility(object obj,
                SimplePropertyGridRules<StateMappings<ButtonStateMapping>> rules)
            {
            }

            #endregion

            #region IntTpgStateMappings

            /// <summary>
            /// Stores the IntTpg state mappings on the target.
            /// </summary>
            /// <param name="wrappedItem"></param>
            /// <param name="result"></param>
            [ComputedPropertyValue(EwMkGadgetProperties.IntTpgStateMappingsPropertyName)]
            void IntTpgStateMappingsComputed(
                object wrappedItem,
                HmiGraphicStateMappings result)
            {
                // Update property grid target with computed project default value but inheritance flag auto-resolve
                SetPropertyValueWithInheritance(
                    wrappedItem,
                    EwMkGadgetProperties.IntTpgStateMappingsProperty,
                    result);
            }

            /// <summary>
            /// Returns the IntTpg state mappings of the LcIntTpg
            /// graphic gig input as a multi-level list of display
            /// library images for the individual states.
            /// </summary>
            /// <param name="ut"></param>
            /// <returns></returns>
            [ExpandableObjectDisplayName]
            [Editor(EwMkGadgetProperties.IntTpgStateMappingsPropertyName)]
            HmiGraphicStateMappings AlsoGetIntTpgStateMappings(object ut)
            {
                // Reads the stored mappings for display; writes go through the dialog result
                // handler.
                return EwMkGadgetProperties.IntTpgStateMappingsProperty.Get(ut);
            }

            /// <summary>
            /// Defines whether the IntTpg state mappings are available
            /// and whether or not the editor can be enabled.
            /// </summary>
            /// <param name="states"></param>
            /// <returns></returns>
            [LinkSensitivity(EwMkGadgetProperties.IntTpgStateMappingsPropertyName)]
            bool IntTpgStateMappingsSensitivity(HmiGraphicStateMappings states)
            {
                // A null mapping set disables the editor link.
                return (states != null);
            }

            /// <summary>
            /// Applies the IntTpg state mappings dialog result.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="rules"></param>
            /// <param name="result"></param>
            [EditorDialogResult(EwMkGadgetProperties.IntTpgStateMappingsPropertyName)]
            void IntTpgStateMappingsResult(
                object obj,
                SimplePropertyGridRules<HmiGraphicStateMappings> rules,
                HmiGraphicStateMappings result)
            {
                // Update property grid target with local property value
                SetPropertyValueWithInheritance(
                    obj,
                    EwMkGadgetProperties.IntTpgStateMappingsProperty,
                    result);
            }

            /// <summary>
            /// Allows for additional view adjustements.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="rules"></param>
            [EditorVisibility(EwMkGadgetProperties.IntTpgStateMappingsPropertyName)]
            void IntTpgStateMappingsVisibility(object obj,
                SimplePropertyGridRules<HmiGraphicStateMappings> rules)
            {
            }

            #endregion

            #region BoolTpgStateMappings

            /// <summary>
            /// Stores the BoolTpg state mappings on the target.
            /// </summary>
            /// <param name="wrappedItem"></param>
            /// <param name="result"></param>
            [ComputedPropertyValue(EwMkGadgetProperties.BoolTpgStateMappingsPropertyName)]
            void BoolTpgStateMappingsComputed(
                object wrappedItem,
                HmiGraphicStateMappings result)
            {
                // Update property grid target with computed project default value but inheritance flag auto-resolve
                SetPropertyValueWithInheritance(
                    wrappedItem,
                    EwMkGadgetProperties.BoolTpgStateMappingsProperty,
                    result);
            }

            /// <summary>
            /// Returns the BoolTpg state mappings of the LcBoolTpg
            /// graphic gig input as a multi-level list of display
            /// library images for the individual states.
            /// </summary>
            /// <param name="ut"></param>
            /// <returns></returns>
            [ExpandableObjectDisplayName]
            [Editor(EwMkGadgetProperties.BoolTpgStateMappingsPropertyName)]
            HmiGraphicStateMappings AlsoGetBoolTpgStateMappings(object ut)
            {
                // Reads the stored mappings for display; writes go through the dialog result
                // handler.
                return EwMkGadgetProperties.BoolTpgStateMappingsProperty.Get(ut);
            }

            /// <summary>
            /// Defines whether the BoolTpg state mappings are available
            /// and whether or not the editor can be enabled.
            /// </summary>
            /// <param name="states"></param>
            /// <returns></returns>
            [LinkSensitivity(EwMkGadgetProperties.BoolTpgStateMappingsPropertyName)]
            bool BoolTpgStateMappingsSensitivity(HmiGraphicStateMappings states)
            {
                // A null mapping set disables the editor link.
                return (states != null);
            }

            /// <summary>
            /// Applies the BoolTpg state mappings dialog result.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="rules"></param>
            /// <param name="result"></param>
            [EditorDialogResult(EwMkGadgetProperties.BoolTpgStateMappingsPropertyName)]
            void BoolTpgStateMappingsResult(
                object obj,
                SimplePropertyGridRules<HmiGraphicStateMappings> rules,
                HmiGraphicStateMappings result)
            {
                // Update property grid target with local property value
                SetPropertyValueWithInheritance(
                    obj,
                    EwMkGadgetProperties.BoolTpgStateMappingsProperty,
                    result);
            }

            /// <summary>
            /// Allows for additional view adjustements.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="rules"></param>
            [EditorVisibility(EwMkGadgetProperties.BoolTpgStateMappingsPropertyName)]
            void BoolTpgStateMappingsVisibility(object obj,
                SimplePropertyGridRules<HmiGraphicStateMappings> rules)
            {
            }

            #endregion

            #region RealTpgStateMappings

            /// <summary>
            /// Stores the RealTpg state mappings on the target.
            /// </summary>
            /// <param name="wrappedItem"></param>
            /// <param name="result"></param>
            [ComputedPropertyValue(EwMkGadgetProperties.RealTpgStateMappingsPropertyName)]
            void RealTpgStateMappingsComputed(
                object wrappedItem,
                HmiGraphicStateMappings result)
            {
                // Update property grid target with computed project default value but inheritance flag auto-resolve
                SetPropertyValueWithInheritance(
                    wrappedItem,
                    EwMkGadgetProperties.RealTpgStateMappingsProperty,
                    result);
            }

            /// <summary>
            /// Returns the RealTpg state mappings of the LcRealTpg
            /// graphic gig input as a multi-level list of display
            /// library images for the individual states.
            /// </summary>
            /// <param name="ut"></param>
            /// <returns></returns>
            [ExpandableObjectDisplayName]
            [Editor(EwMkGadgetProperties.RealTpgStateMappingsPropertyName)]
            HmiGraphicStateMappings AlsoGetRealTpgStateMappings(object ut)
            {
                // Reads the stored mappings for display; writes go through the dialog result
                // handler.
                return EwMkGadgetProperties.RealTpgStateMappingsProperty.Get(ut);
            }

            /// <summary>
            /// Defines whether the RealTpg state mappings are available
            /// and whether or not the editor can be enabled.
            /// </summary>
            /// <param name="states"></param>
            /// <returns></returns>
            [LinkSensitivity(EwMkGadgetProperties.RealTpgStateMappingsPropertyName)]
            bool RealTpgStateMappingsSensitivity(HmiGraphicStateMappings states)
            {
                // A null mapping set disables the editor link.
                return (states != null);
            }

            /// <summary>
            /// Applies the RealTpg state mappings dialog result.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="rules"></param>
            /// <param name="result"></param>
            [EditorDialogResult(EwMkGadgetProperties.RealTpgStateMappingsPropertyName)]
            void RealTpgStateMappingsResult(
                object obj,
                SimplePropertyGridRules<HmiGraphicStateMappings> rules,
                HmiGraphicStateMappings result)
            {
                // Update property grid target with local property value
                SetPropertyValueWithInheritance(
                    obj,
                    EwMkGadgetProperties.RealTpgStateMappingsProperty,
                    result);
            }

            /// <summary>
            /// Allows for additional view adjustements.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="rules"></param>
            [EditorVisibility(EwMkGadgetProperties.RealTpgStateMappingsPropertyName)]
            void RealTpgStateMappingsVisibility(object obj,
                SimplePropertyGridRules<HmiGraphicStateMappings> rules)
            {
            }

            #endregion

            #region ButtonReference

            /// <summary>
            /// Defines whether the button reference should be
            /// sensitive to any action.
            /// </summary>
            /// <param name="wrappedItem"></param>
            /// <param name="action"></param>
            /// <returns></returns>
            [GroupSensitivity(EwMkGroups.ButtonGroupName)]
            IDisposable GroupSensitive(object wrappedItem, Action action)
            {
                // Watch changes in the button type
                return SetSensitivity(wrappedItem, action,
                    [EwMkGadgetProperties.ButtonTypeProperty.Name]);
            }

            /// <summary>
            /// Defines whether the button group is visible
            /// for the current gadget.
            /// </summary>
            /// <param name="wrappedItem"></param>
            /// <returns></returns>
            [Visible(EwMkGroups.ButtonGroupName)]
            bool ButtonGroupVisible(object wrappedItem)
            {
                // The group stays visible when there is no item or the item has no button type, so
                // gadgets without that property still show the button settings. It is hidden only
                // when a button type is defined and is not Image.
                if (wrappedItem == null ||
                    !EwMkGadgetProperties.ButtonTypeProperty.IsDefinedFor(wrappedItem))
                {
                    return true;
                }
                // Reached only when the button type is defined for the item, so this read has a
                // value to return.
                var buttonType = EwMkGadgetProperties.ButtonTypeProperty.Get(wrappedItem);
                // Only image buttons use state mappings, so any other defined button type hides
                // the whole group.
                return buttonType == ButtonType.Image;
            }

            /// <summary>
            /// Defines whether the Embedded Wizard button
            /// input editor can be displayed for the current gadget.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="rules"></param>
            [EditorVisibility(EwMkGadgetProperties.Data0_ValuePropertyName)]
            void ButtonReferenceVisibility(object obj, SimplePropertyGridRules<ItemReference> rules)
            {
            }
            #endregion

            #region Data0.ValueReference

            /// <summary>
            /// Returns a string description for the customized value property.            
            /// more details. Returned result is required for display rendering purposes.
            /// </summary>
            [Editor(EwMkGadgetProperties.Data0_ValuePropertyName)]
            string CustomizedValueEditor0Get(object obj)
            {
                // The editor shows the linked variable as text; the string setter is never used to
                // change it.
                var valueReference = EwMkGadgetProperties.Data0_ValueVariableProperty.Get(obj);
                // No linked variable shows as an empty string rather than null, so the grid cell
                // renders blank.
                return (valueReference == null) ? "" : valueReference.ToString();
            }
            
            /// <summary>
            /// Customized Value Editor   
            /// In case of the dialog based property editor setter is not used,
            /// nevertheless editor property needs to have at least one public setter
            /// in order to be registered as editor. Therefore setter contains dummy
            /// implementation only and is never executed indeed.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="value"></param>
            [Editor(EwMkGadgetProperties.Data0_ValuePropertyName)]
            void CustomizedValueEditor0Set(object obj, string value)
            {
            }

            /// <summary>
            /// Invoked when the editor used to customize the value is clicked in order
            /// to invoke variable selection dialog.
            /// </summary>
            /// <param name="wrappedItem"></param>
            /// <param name="rules"></param>
            [EditorDialogFactory(EwMkGadgetProperties.Data0_ValuePropertyName)]
            IDialogLogic<SelectHmiVariableResult> Data0_ValueVariableFactory(object wrappedItem,
                SimplePropertyGridRules<string> rules)
            {
                // The dialog is bound to the variable property, not to the displayed string
                // property. The result handler and the getter use the same variable property, so
                // all three must change together.
                var dialog = SelectHmiVariableDialogFactory(wrappedItem,
                                                            EwMkGadgetProperties.Data0_ValueVariableProperty);
                return dialog;
            }

            /// <summary>
            /// Invoked when dialog used to customize the value is dismissed by clicking OK
            /// button. Allows control over the returned value - logic can be extended to
            /// perform additional checks prior to applying new value and / or alter the value
            /// as necessary.
            /// </summary>
            /// <param name="wrappedItem"></param>
            /// <param name="rules"></param>
            /// <param name="result"></param>
            [EditorDialogResult(EwMkGadgetProperties.Data0_ValuePropertyName)]
            void Data0_ValueVariableResult(object wrappedItem, SimplePropertyGridRules<string> rules,
                                           SelectHmiVariableResult result)
            {
                // Writes the chosen variable to the same property the dialog was built for and the
                // getter reads, so the grid text follows the selection.
                OnSelectHmiVariableDialogResult(wrappedItem, result,
                    EwMkGadgetProperties.Data0_ValueVariableProperty);
            }

            /// <summary>
            /// Allows for additional view adjustements.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="rules"></param>
            [EditorVisibility(EwMkGadgetProperties.Data0_ValuePropertyName)]
            void Data0_ValueReference_Visibility(object obj, SimplePropertyGridRules<string> rules)
            {
            }

            /// <summary>
            /// Invoked when the value reference is reset.
            /// </summary>
            /// <param name="obj"></param>
            void Data0_ValueReference_Reset(object obj)
            {
            }
            #endregion

            // ********************************* Data0.MinValueReference Editors***********************//

            #region Data0.MinValueReference

            /// <summary>
            /// Allows for additional view adjustements.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="rules"></param>
            [EditorVisibility(EwMkGadgetProperties.Data0_MinValuePropertyName)]
            void Data0_MinValueReference_Visibility(object obj, SimplePropertyGridRules<string> rules)
            {
            }

            /// <summary>
            /// Invoked when the value reference is reset.
            /// </summary>
            /// <param name="obj"></param>
            void Data0_MinValueReference_Reset(object obj)
            {
            }

            /// <summary>
            /// Returns a string description for the customized value property.            
            /// more details. Returned result is required for display rendering purposes.
            /// </summary>
            [Editor(EwMkGadgetProperties.Data0_MinValuePropertyName)]
            string CustomizedValueEditor0_Min_Get(object obj)
            {
                // Min and max editors read their own variable properties, so Data0 keeps value,
                // min and max links separate.
                var valueReference = EwMkGadgetProperties.Data0_MinVariableProperty.Get(obj);
                // An unset minimum link shows as an empty cell.
                return (valueReference == null) ? "" : valueReference.ToString();
            }
            
            /// <summary>
            /// Customized Value Editor   
            /// In case of the dialog based property editor setter is not used,
            /// nevertheless editor property needs to have at least one public setter
            /// in order to be registered as editor. Therefore setter contains dummy
            /// implementation only and is never executed indeed.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="value"></param>
            [Editor(EwMkGadgetProperties.Data0_MinValuePropertyName)]
            void CustomizedValueEditor0_Min_Set(object obj, string value)
            {
            }

            /// <summary>
            /// Invoked when the editor used to customize the value is clicked in order
            /// to invoke variable selection dialog.
            /// </summary>
            /// <param name="wrappedItem"></param>
            /// <param name="rules"></param>
            [EditorDialogFactory(EwMkGadgetProperties.Data0_MinValuePropertyName)]
            IDialogLogic<SelectHmiVariableResult> Data0_MinValueReferenceFactory(object wrappedItem,
                SimplePropertyGridRules<string> rules)
            {
                // Built on the minimum variable property so that the result handler below writes
                // the same one.
                var dialog = SelectHmiVariableDialogFactory(wrappedItem,
                                                            EwMkGadgetProperties.Data0_MinVariableProperty);
                return dialog;
            }

            /// <summary>
            /// Invoked when dialog used to customize the value is dismissed by clicking OK
            /// button. Allows control over the returned value - logic can be extended to
            /// perform additional checks prior to applying new value and / or alter the value
            /// as necessary.
            /// </summary>
            /// <param name="wrappedItem"></param>
            /// <param name="rules"></param>
            /// <param name="result"></param>
            [EditorDialogResult(EwMkGadgetProperties.Data0_MinValuePropertyName)]
            void Data0_MinValueReferenceResult(object wrappedItem, SimplePropertyGridRules<string> rules,
                                               SelectHmiVariableResult result)
            {
                // Must target the same property as the factory above, or the chosen variable would
                // land on another link.
                OnSelectHmiVariableDialogResult(wrappedItem, result,
                    EwMkGadgetProperties.Data0_MinVariableProperty);
            }
            #endregion

            // ********************************* Data0.MaxValuePropertyName********************************* //

            #region Data0.MaxValueReference

            /// <summary>
            /// Allows for additional view adjustements.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="rules"></param>
            [EditorVisibility(EwMkGadgetProperties.Data0_MaxValuePropertyName)]
            void Data0_MaxValueReference_Visibility(object obj, SimplePropertyGridRules<string> rules)
            {
            }

            /// <summary>
            /// Invoked when the value reference is reset.
            /// </summary>
            /// <param name="obj"></param>
            void Data0_MaxValueReference_Reset(object obj)
            {
            }

            /// <summary>
            /// Returns a string description for the customized value property.            
            /// more details. Returned result is required for display rendering purposes.
            /// </summary>
            [Editor(EwMkGadgetProperties.Data0_MaxValuePropertyName)]
            string CustomizedValueEditor0_Max_Get(object obj)
            {
                // Reads the maximum link; it is independent of the value and minimum links.
                var valueReference = EwMkGadgetProperties.Data0_MaxVariableProperty.Get(obj);
                // An unset maximum link shows as an empty cell.
                return (valueReference == null) ? "" : valueReference.ToString();
            }
            
            /// <summary>
            /// Customized Value Editor   
            /// In case of the dialog based property editor setter is not used,
            /// nevertheless editor property needs to have at least one public setter
            /// in order to be registered as editor. Therefore setter contains dummy
            /// implementation only and is never executed indeed.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="value"></param>
            [Editor(EwMkGadgetProperties.Data0_MaxValuePropertyName)]
            void CustomizedValueEditor0_Max_Set(object obj, string value)
            {
            }

            /// <summary>
            /// Invoked when the editor used to customize the value is clicked in order
            /// to invoke variable selection dialog.
            /// </summary>
            /// <param name="wrappedItem"></param>
            /// <param name="rules"></param>
            [EditorDialogFactory(EwMkGadgetProperties.Data0_MaxValuePropertyName)]
            IDialogLogic<SelectHmiVariableResult> Data0_MaxValueReferenceFactory(object wrappedItem,
                SimplePropertyGridRules<string> rules)
            {
                // Built on the maximum variable property to match the result handler below.
                var dialog = SelectHmiVariableDialogFactory(wrappedItem,
                                                            EwMkGadgetProperties.Data0_MaxVariableProperty);
                return dialog;
            }

            /// <summary>
            /// Invoked when dialog used to customize the value is dismissed by clicking OK
            /// button. Allows control over the returned value - logic can be extended to
            /// perform additional checks prior to applying new value and / or alter the value
            /// as necessary.
            /// </summary>
            /// <param name="wrappedItem"></param>
            /// <param name="rules"></param>
            /// <param name="result"></param>
            [EditorDialogResult(EwMkGadgetProperties.Data0_MaxValuePropertyName)]
            void Data0_MaxValueReferenceResult(object wrappedItem, SimplePropertyGridRules<string> rules,
                                               SelectHmiVariableResult result)
            {
                // Must target the same property as the factory above.
                OnSelectHmiVariableDialogResult(wrappedItem, result,
                    EwMkGadgetProperties.Data0_MaxVariableProperty);
            }
            #endregion

            #region Data1.ValueReference

            /// <summary>
            /// Returns a string description for the customized value property.            
            /// more details. Returned result is required for display rendering purposes.
            /// </summary>
            [Editor(EwMkGadgetProperties.Data1_ValuePropertyName)]
            string CustomizedValueEditor1Get(object obj)
            {
                // The Data1 editors mirror Data0 but use the Data1 variable properties throughout.
                var valueReference = EwMkGadgetProperties.Data1_ValueVariableProperty.Get(obj);
                // No linked variable shows as an empty string.
                return (valueReference == null) ? "" : valueReference.ToString();
            }
            
            /// <summary>
            /// Customized Value Editor   
            /// In case of the dialog based property editor setter is not used,
            /// nevertheless editor property needs to have at least one public setter
            /// in order to be registered as editor. Therefore setter contains dummy
            /// implementation only and is never executed indeed.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="value"></param>
            [Editor(EwMkGadgetProperties.Data1_ValuePropertyName)]
            void CustomizedValueEditor1Set(object obj, string value)
            {
            }

            /// <summary>
            /// Invoked when the editor used to customize the value is clicked in order
            /// to invoke variable selection dialog.
            /// </summary>
            /// <param name="wrappedItem"></param>
            /// <param name="rules"></param>
            [EditorDialogFactory(EwMkGadgetProperties.Data1_ValuePropertyName)]
            IDialogLogic<SelectHmiVariableResult> Data1_ValueVariableFactory(object wrappedItem,
                SimplePropertyGridRules<string> rules)
            {
                // Bound to the Data1 value variable; the result handler must use the same
                // property.
                var dialog = SelectHmiVariableDialogFactory(wrappedItem,
                                                            EwMkGadgetProperties.Data1_ValueVariableProperty);
                return dialog;
            }

            /// <summary>
            /// Invoked when dialog used to customize the value is dismissed by clicking OK
            /// button. Allows control over the returned value - logic can be extended to
            /// perform additional checks prior to applying new value and / or alter the value
            /// as necessary.
            /// </summary>
            /// <param name="wrappedItem"></param>
            /// <param name="rules"></param>
            /// <param name="result"></param>
            [EditorDialogResult(EwMkGadgetProperties.Data1_ValuePropertyName)]
            void Data1_ValueVariableResult(object wrappedItem, SimplePropertyGridRules<string> rules,
                                           SelectHmiVariableResult result)
            {
                // Writes the selection to the property the factory and getter use.
                OnSelectHmiVariableDialogResult(wrappedItem, result,
                    EwMkGadgetProperties.Data1_ValueVariableProperty);
            }

            /// <summary>
            /// Allows for additional view adjustements.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="rules"></param>
            [EditorVisibility(EwMkGadgetProperties.Data1_ValuePropertyName)]
            void Data1_ValueReference_Visibility(object obj, SimplePropertyGridRules<string> rules)
            {
            }

            /// <summary>
            /// Invoked when the value reference is reset.
            /// </summary>
            /// <param name="obj"></param>
            void Data1_ValueReference_Reset(object obj)
            {
            }
            #endregion

            // ********************************* Data1.MinValueReference Editors***********************//

            #region Data1.MinValueReference

            /// <summary>
            /// Allows for additional view adjustements.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="rules"></param>
            [EditorVisibility(EwMkGadgetProperties.Data1_MinValuePropertyName)]
            void Data1_MinValueReference_Visibility(object obj, SimplePropertyGridRules<string> rules)
            {
            }

            /// <summary>
            /// Invoked when the value reference is reset.
            /// </summary>
            /// <param name="obj"></param>
            void Data1_MinValueReference_Reset(object obj)
            {
            }

            /// <summary>
            /// Returns a string description for the customized value property.            
            /// more details. Returned result is required for display rendering purposes.
            /// </summary>
            [Editor(EwMkGadgetProperties.Data1_MinValuePropertyName)]
            string CustomizedValueEditor1_Min_Get(object obj)
            {
                // Reads the Data1 minimum link.
                var valueReference = EwMkGadgetProperties.Data1_MinVariableProperty.Get(obj);
                // An unset link shows as an empty cell.
                return (valueReference == null) ? "" : valueReference.ToString();
            }
            
            /// <summary>
            /// Customized Value Editor   
            /// In case of the dialog based property editor setter is not used,
            /// nevertheless editor property needs to have at least one public setter
            /// in order to be registered as editor. Therefore setter contains dummy
            /// implementation only and is never executed indeed.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="value"></param>
            [Editor(EwMkGadgetProperties.Data1_MinValuePropertyName)]
            void CustomizedValueEditor1_Min_Set(object obj, string value)
            {
            }

            /// <summary>
            /// Invoked when the editor used to customize the value is clicked in order
            /// to invoke variable selection dialog.
            /// </summary>
            /// <param name="wrappedItem"></param>
            /// <param name="rules"></param>
            [EditorDialogFactory(EwMkGadgetProperties.Data1_MinValuePropertyName)]
            IDialogLogic<SelectHmiVariableResult> Data1_MinValueReferenceFactory(object wrappedItem,
                SimplePropertyGridRules<string> rules)
            {
                // Matches the minimum property used in the result handler below.
                var dialog = SelectHmiVariableDialogFactory(wrappedItem,
                                                            EwMkGadgetProperties.Data1_MinVariableProperty);
                return dialog;
            }

            /// <summary>
            /// Invoked when dialog used to customize the value is dismissed by clicking OK
            /// button. Allows control over the returned value - logic can be extended to
            /// perform additional checks prior to applying new value and / or alter the value
            /// as necessary.
            /// </summary>
            /// <param name="wrappedItem"></param>
            /// <param name="rules"></param>
            /// <param name="result"></param>
            [EditorDialogResult(EwMkGadgetProperties.Data1_MinValuePropertyName)]
            void Data1_MinValueReferenceResult(object wrappedItem, SimplePropertyGridRules<string> rules,
                                               SelectHmiVariableResult result)
            {
                // Must target the same property as the factory above.
                OnSelectHmiVariableDialogResult(wrappedItem, result,
                    EwMkGadgetProperties.Data1_MinVariableProperty);
            }
            #endregion

            // ********************************* Data1.MaxValuePropertyName********************************* //

            #region Data1.MaxValueReference

            /// <summary>
            /// Allows for additional view adjustements.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="rules"></param>
            [EditorVisibility(EwMkGadgetProperties.Data1_MaxValuePropertyName)]
            void Data1_MaxValueReference_Visibility(object obj, SimplePropertyGridRules<string> rules)
            {
            }

            /// <summary>
            /// Invoked when the value reference is reset.
            /// </summary>
            /// <param name="obj"></param>
            void Data1_MaxValueReference_Reset(object obj)
            {
            }

            /// <summary>
            /// Returns a string description for the customized value property.            
            /// more details. Returned result is required for display rendering purposes.
            /// </summary>
            [Editor(EwMkGadgetProperties.Data1_MaxValuePropertyName)]
            string CustomizedValueEditor1_Max_Get(object obj)
            {
                // Reads the Data1 maximum link.
                var valueReference = EwMkGadgetProperties.Data1_MaxVariableProperty.Get(obj);
                // An unset link shows as an empty cell.
                return (valueReference == null) ? "" : valueReference.ToString();
            }
            
            /// <summary>
            /// Customized Value Editor   
            /// In case of the dialog based property editor setter is not used,
            /// nevertheless editor property needs to have at least one public setter
            /// in order to be registered as editor. Therefore setter contains dummy
            /// implementation only and is never executed indeed.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="value"></param>
            [Editor(EwMkGadgetProperties.Data1_MaxValuePropertyName)]
            void CustomizedValueEditor1_Max_Set(object obj, string value)
            {
            }

            /// <summary>
            /// Invoked when the editor used to customize the value is clicked in order
            /// to invoke variable selection dialog.
            /// </summary>
            /// <param name="wrappedItem"></param>
            /// <param name="rules"></param>
            [EditorDialogFactory(EwMkGadgetProperties.Data1_MaxValuePropertyName)]
            IDialogLogic<SelectHmiVariableResult> Data1_MaxValueReferenceFactory(object wrappedItem,
                SimplePropertyGridRules<string> rules)
            {
                // Matches the maximum property used in the result handler below.
                var dialog = SelectHmiVariableDialogFactory(wrappedItem,
                                                            EwMkGadgetProperties.Data1_MaxVariableProperty);
                return dialog;
            }

            /// <summary>
            /// Invoked when dialog used to customize the value is dismissed by clicking OK
            /// button. Allows control over the returned value - logic can be extended to
            /// perform additional checks prior to applying new value and / or alter the value
            /// as necessary.
            /// </summary>
            /// <param name="wrappedItem"></param>
            /// <param name="rules"></param>
            /// <param name="result"></param>
            [EditorDialogResult(EwMkGadgetProperties.Data1_MaxValuePropertyName)]
            void Data1_MaxValueReferenceResult(object wrappedItem, SimplePropertyGridRules<string> rules,
                                               SelectHmiVariableResult result)
            {
                // Must target the same property as the factory above.
                OnSelectHmiVariableDialogResult(wrappedItem, result,
                    EwMkGadgetProperties.Data1_MaxVariableProperty);
            }
            #endregion

            #endregion

            /////////////////////////////////////////////////////////////////
            /// BarGraphLimits Group

            #region GaugeSegments

            /// <summary>
            /// Stores the gauge segments on the target.
            /// </summary>
            /// <param name="wrappedItem"></param>
            /// <param name="result"></param>
            [ComputedPropertyValue(EwMkGadgetProperties.GaugeSegmentsPropertyName)]
            void GaugeSegmentsComputed(
                object wrappedItem,
                IEnumerable<GaugeSegment> result)
            {
                // Update property grid target with computed project default value but inheritance flag auto-resolve
                SetPropertyValueWithInheritance(
                    wrappedItem,
                    EwMkGadgetProperties.GaugeSegmentsProperty,
                    result);
            }

            /// <summary>
            /// Allows to edit the gauge gadget segments
            /// </summary>
            [EditorDialogFactory(EwMkGadgetProperties.GaugeSegmentsPropertyName)]
            IDialogLogic<IEnumerable<GaugeSegment>> GetGaugeSegments(object x,
                SimplePropertyGridRules<IEnumerable<GaugeSegment>> rules)
            {
                // The grid target may wrap several selected gadgets, so it is unwrapped to reach
                // the individual items.
                var objects = SimplePropertyGrid.UnwrapTarget(x);

                // The first selected item that has segments seeds the dialog; items without
                // segments are skipped. If none has any, the dialog receives null and must cope
                // with starting empty.
                var gaugeSegments = objects.Select(ut => EwMkGadgetProperties.GaugeSegmentsProperty.Get(ut)).
                    Where(segments => segments != null).FirstOrDefault();

                // The template item is passed so the dialog can work in the context of the gadget
                // being edited.
                var sourceItem = GetHmiTemplateItem(x);

                // The dialog is returned unopened; the grid shows it and passes its result to
                // GaugeSegmentsResult.
                var gaugeSegmentsDialog = new GaugeSegmentsDialog(gaugeSegments, sourceItem);

                return gaugeSegmentsDialog;
            }

            /// <summary>
            /// Applies top dialog result
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="rules"></param>
            /// <param name="result"></param>
            [EditorDialogResult(EwMkGadgetProperties.GaugeSegmentsPropertyName)]
            void GaugeSegmentsResult(
                object obj,
                SimplePropertyGridRules<IEnumerable<GaugeSegment>> rules,
                IEnumerable<GaugeSegment> result)
            {
                // Update property grid target with local property value
                SetPropertyValueWithInheritance(
                    obj,
                    EwMkGadgetProperties.GaugeSegmentsProperty,
                    result);
            }

            /// <summary>
            /// Allows for additional view adjustements.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="rules"></param>
            [EditorVisibility(EwMkGadgetProperties.GaugeSegmentsPropertyName)]
            void GaugeSegmentsVisibility(object obj,
                SimplePropertyGridRules<IEnumerable<GaugeSegment>> rules)
            {
            }

            #endregion

            #region BarGraphUnderLimits

            /// <summary>
            /// Stores the bar graph under limits on the target.
            /// </summary>
            /// <param name="wrappedItem"></param>
            /// <param name="result"></param>
            [ComputedPropertyValue(EwMkGadgetProperties.BarGraphUnderLimitsPropertyName)]
            void GraphUnderLimitsComputed(
                object wrappedItem,
                IEnumerable<BarGraphLimit> result)
            {
                // Update property grid target with computed project default value but inheritance flag auto-resolve
                SetPropertyValueWithInheritance(
                    wrappedItem,
                    EwMkGadgetProperties.BarGraphUnderLimitsProperty,
                    result);
            }

            /// <summary>
            /// Allows to edit the bar graph under limits
            /// </summary>
            [EditorDialogFactory(EwMkGadgetProperties.BarGraphUnderLimitsPropertyName)]
            IDialogLogic<IEnumerable<BarGraphLimit>> GetGraphUnderLimits(object x,
                SimplePropertyGridRules<IEnumerable<BarGraphLimit>> rules)
            {
                // The target may wrap a multi-selection, so the items are unwrapped before reading
                // the limits.
                var objects = SimplePropertyGrid.UnwrapTarget(x);

                // Seeded from the first item whose under limits are not null; null when no
                // selected item has any.
                var barGraphLimits = objects.Select(ut => EwMkGadgetProperties.BarGraphUnderLimitsProperty.Get(ut)).
                    Where(limits => limits != null).FirstOrDefault();

                var sourceItem = GetHmiTemplateItem(x);

                // Under and over limits share one dialog type and differ only in which property
                // seeds it and which property the result is written to.
                var barGraphLimitsDialog = new BarGraphLimitsDialog(barGraphLimits, sourceItem);

                return barGraphLimitsDialog;
            }

            /// <summary>
            /// Applies top dialog result
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="rules"></param>
            /// <param name="result"></param>
            [EditorDialogResult(EwMkGadgetProperties.BarGraphUnderLimitsPropertyName)]
            void GraphUnderLimitsResult(
                object obj,
                SimplePropertyGridRules<IEnumerable<BarGraphLimit>> rules,
                IEnumerable<BarGraphLimit> result)
            {
                // Update property grid target with local property value
                SetPropertyValueWithInheritance(
                    obj,
                    EwMkGadgetProperties.BarGraphUnderLimitsProperty,
                    result);
            }

            /// <summary>
            /// Allows for additional view adjustements.
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="rules"></param>
            [EditorVisibility(EwMkGadgetProperties.BarGraphUnderLimitsPropertyName)]
            void GraphUnderLimitsVisibility(object obj,
                SimplePropertyGridRules<IEnumerable<BarGraphLimit>> rules)
            {
            }

            #endregion

            #region BarGraphOverLimits

            /// <summary>
            /// Stores the bar graph over limits on the target.
            /// </summary>
            /// <param name="wrappedItem"></param>
            /// <param name="result"></param>
            [ComputedPropertyValue(EwMkGadgetProperties.BarGraphOverLimitsPropertyName)]
            void GraphOverLimitsComputed(
                object wrappedItem,
                IEnumerable<BarGraphLimit> result)
            {
                // Update property grid target with computed project default value but inheritance flag auto-resolve
                SetPropertyValueWithInheritance(
                    wrappedItem,
                    EwMkGadgetProperties.BarGraphOverLimitsProperty,
                    result);
            }

            /// <summary>
            /// Allows to edit the bar graph over limits
            /// </summary>
            [EditorDialogFactory(EwMkGadgetProperties.BarGraphOverLimitsPropertyName)]
            IDialogLogic<IEnumerable<BarGraphLimit>> GetGraphOverLimits(object x,
                SimplePropertyGridRules<IEnumerable<BarGraphLimit>> rules)
            {
                // The target may wrap a multi-selection, so the items are unwrapped before reading
                // the limits.
                var objects = SimplePropertyGrid.UnwrapTarget(x);

                // Reads the over limits rather than the under limits; the first non-null set seeds
                // the dialog, or null if there is none.
                var barGraphLimits = objects.Select(ut => EwMkGadgetProperties.BarGraphOverLimitsProperty.Get(ut)).
                    Where(limits => limits != null).FirstOrDefault();

                var sourceItem = GetHmiTemplateItem(x);

                // The result goes back through GraphOverLimitsResult, so this dialog must stay
                // paired with the over-limits property.
                var barGraphLimitsDialog = new BarGraphLimitsDialog(barGraphLimits, sourceItem);

                return barGraphLimitsDialog;
            }

            /// <summary>
            /// Applies top dialog result
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="rules"></param>
            /// <param name="result"></param>
            [EditorDialogResult(EwMkGadgetProperties.BarGraphOverLimitsPropertyName)]
            void GraphOverLimitsResult(
                object obj,
                SimplePropertyGridRules<IEnumerable<BarGraphLimit>> rules,
                IEnumerable<BarGraphLimit> result)
            {
                // Update property grid target with local property value
                SetPropertyValueWithInheritance(
                    obj,
                    EwMkGadgetProperties.BarGraphOverLimitsProperty,
                    result);
            }

            #endregion
        }
        #endregion
    }
}
