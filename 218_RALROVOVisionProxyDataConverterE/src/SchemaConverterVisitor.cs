/*
 * Converts a parsed legacy schema into a page of SCADA schema controls, one visitor callback per
 * gadget kind. The constructor creates the page's view box and a root canvas, and each OnVisiting
 * handler then builds one control through a GenerateSchemaGadgetControl overload and appends it to
 * that canvas, so the constructor must run before any gadget is visited. Gadgets that reference
 * data points resolve them through a per-station tracker, falling back to a shared default one,
 * and bind actions, evaluators or references to the new data point's properties. Shared helpers
 * copy position, colour, font and border settings, and they derive part identifiers for controls
 * that a single gadget is split into. Mix-gadget animation frames reuse the same overloads to
 * build one nested control per frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.VisitorPattern;
using RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Actions;
using RALROVO.SCADA.Shared.Modules.Schemas;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls;
using RALROVO.SCADA.Shared.Data;
using System.Windows;
using System.IO;
using System.Globalization;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Animations;
using System.Windows.Media;
using System.Drawing;
using RALROVO.SCADA.Shared.Modules.Schemas.Resources;
using RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema.Animations;
using RALROVO.SCADA.Shared.History.Chart;
using System.Windows.Media.Imaging;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Connectors;
using System.Text.RegularExpressions;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.ScadaStation.Data;
using RALROVO.SCADA.Data.Alarms;
using RALROVO.SCADA.Shared.Data.Actions;
using RALROVO.SCADA.Data.LegacyDPProperties.ActionProperties;
using RALROVO.SCADA.Shared.Data.Properties;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Shared.Data.Script;
using RALROVO.SCADA.Data.AlvoTixDPCores;
using RALROVO.SCADA.Data.LegacyDPCores;
using RALROVO.SCADA.Data.BasicDPCores;

namespace RALROVO.Vision.Proxy.DataConverter.Engine
{
    partial class SchemaConverterVisitor : VisitorBase
    {
        /// <summary>
        /// Target page; its ViewBox.Graphics canvas, set up in the constructor, receives every
        /// top-level control produced here.
        /// </summary>
        Page m_Page;
        /// <summary>
        /// Default data-point tracker. Button, mix, tpg and value gadgets use it when their station
        /// has no tracker of its own, while chart, QH and heating-curve lookups always go through
        /// it directly.
        /// </summary>
        DataPointTracker m_DpTracker;
        /// <summary>
        /// Per-station trackers, looked up by a gadget's StationId; a null result selects
        /// m_DpTracker.
        /// </summary>
        DataPointTrackers m_DpTrackers;
        NameGuidTracker m_SchemaTracker;
        /// <summary>
        /// Resolves station and chart names to GUIDs, both for history redirects and for the chart
        /// template file path of chart gadgets.
        /// </summary>
        NameGuidTracker m_ChartTracker;
        /// <summary>
        /// Directory that source bitmap file names are joined to with the platform directory
        /// separator before conversion.
        /// </summary>
        string m_BitmapSourcePath;
        string m_BitmapOutputPath;
        /// <summary>
        /// Only when true are button data points tested for the alarm core, switching action names
        /// to the fixed "ACK"/"RESET" pair.
        /// </summary>
        bool m_UseAlvoTixAlarmDpCore;
        /// <summary>
        /// Style assigned to generated buttons and switches for Protective, InfraButton, mix and
        /// tpg gadgets and for value-gadget buttons.
        /// </summary>
        RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ButtonStyle m_ButtonStyle;
        /// <summary>
        /// Concatenated directly with "scada\\projects\\" when a chart template path is built, so
        /// it has to end with a directory separator.
        /// </summary>
        string m_BaseOutputPath;
        Guid m_ProjectId;
        /// <summary>
        /// Upper-cased link key to target pairs read from the optional mapping file; remains null
        /// when no file is given or it cannot be opened.
        /// </summary>
        List<Tuple<string, string>> m_SchemaLinksMapping = null;

        /// <summary>
        /// Builds the button control and appends it to the page canvas; the shared generator is
        /// also reused for animation frames without being appended here.
        /// </summary>
        public bool OnVisiting(SchemaButtonGadget buttonGadget)
        {
            m_Page.ViewBox.Graphics.AddChild(GenerateSchemaGadgetControl(buttonGadget));
            return false;
        }

        /// <summary>
        /// Resolves the data point behind a button gadget, finds the action for the pressed ("up")
        /// interface and, for switch or timer buttons, a second action for the "down" state, then
        /// delegates building the control and its states. With no mapping or no new data point
        /// every action stays null, and a control without actions is still produced.
        /// </summary>
        Control GenerateSchemaGadgetControl(SchemaButtonGadget buttonGadget)
        {
            // Passed on as null; CreateButtonGadgetStates picks the concrete control type from the
            // button style.
            RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Switch gadgetControl = null;

            DataPointTracker localTracker = m_DpTrackers.GetDataPointTracker(buttonGadget.StationId);
            if (localTracker == null)
                localTracker = m_DpTracker;

            // The lookup uses the legacy equipment/group/number address; a null mapping means the
            // data point was not converted.
            DataPointMapping dpMapping = localTracker.GetMapping(buttonGadget.Data.Equip, buttonGadget.Data.Group, buttonGadget.Data.Number);

            ExecuteDataPointAction dpAction = null;
            ExecuteDataPointAction downDpAction = null;

            DPValueProperty toBeModifiedProperty = null;
            DPActionProperty actionProperty = null;
            DPActionProperty downActionProperty = null;

            bool timerButton = false;
            // Alarm detection runs on the old data point and only when the constructor flag is set
            // and a mapping exists; otherwise it is false.
            bool isAlvoTixAlarm = m_UseAlvoTixAlarmDpCore ? (dpMapping != null ? ScadaDataConverter.DetermineIsAlvoTixAlarm(dpMapping.OldDp) : false) : false;

            if (dpMapping != null && dpMapping.NewDp != null)
            {
                // Failed lookups throw instead of returning null, so each stage is wrapped and
                // falls through to the next strategy.
                try
                {   
                    // For the alarm core an Interface of 1 selects "ACK" and any other value
                    // "RESET"; other data points map the numeric interface to a property name
                    // through the mapping.
                    if (isAlvoTixAlarm)
                        actionProperty = dpMapping.NewDp.ActionProperties[buttonGadget.Data.Interface == 1 ? "ACK" : "RESET"];
                    else
                        actionProperty = dpMapping.NewDp.ActionProperties[dpMapping.GetPropertyName(buttonGadget.Data.Interface)];
                }
                catch
                {
                    try
                    {
                        // Second attempt: the button's caption is used as the action property
                        // name, so a caption that matches an action name still binds. When this
                        // also throws, actionProperty stays null and no click action is attached.
                        actionProperty = dpMapping.NewDp.ActionProperties[buttonGadget.Data.Text];
                    }
                    catch
                    {
                    }
                }
                if (actionProperty != null)
                {
                    // The action fires on click and names the property to run; its reference
                    // points at the whole data point that owns the property, not at the property.
                    dpAction = new ExecuteDataPointAction("onclick", actionProperty.Name);
                    dpAction.Reference = ResourceReference.CreateFromDp(actionProperty.ParentDataPoint);

                    // Finds the value property that the action writes, which later drives the
                    // button's visual state; any failure leaves toBeModifiedProperty null, so no
                    // state evaluator is built.
                    try
                    {
                        string propName = String.Empty;
                        if (actionProperty is MaskValueActionProperty)
                        {
                            MaskValueActionProperty maskValue = actionProperty as MaskValueActionProperty;
                            if (maskValue != null)
                            {
                                propName = maskValue.ToBeModifiedPropertyName;
                                // A positive time-button duration marks a timer button; when there
                                // is no separate switch interface, the same action is then reused
                                // for the down state.
                                if (maskValue.TimeButtonFunctionDuration > TimeSpan.Zero)
                                    timerButton = true;
                            }
                        }
                        if (actionProperty is AnalogValueInitActionProperty)
                        {
                            AnalogValueInitActionProperty maskValue = actionProperty as AnalogValueInitActionProperty;
                            if (maskValue != null)
                            {
                                propName = maskValue.TargetPropertyName;
                            }
                        }

                        // Stays empty when the action is neither a mask-value nor an analog-init
                        // action, so no value property is looked up.
                        if (propName != String.Empty)
                        {
                            toBeModifiedProperty = dpMapping.NewDp.ValueProperties[propName];
                        }
                    }
                    catch
                    {
                    }
                }

                // A second action is looked up only for switch buttons with a non-negative
                // SwitchInterface; a negative value means no separate down interface.
                if ((buttonGadget.Data.IsSwitchButton)&&(buttonGadget.Data.SwitchInterface >= 0))
                {
                    try
                    {
                        // Same "ACK"/"RESET" choice as for the up action, now keyed on
                        // SwitchInterface.
                        if (isAlvoTixAlarm)
                            downActionProperty = dpMapping.NewDp.ActionProperties[buttonGadget.Data.SwitchInterface == 1 ? "ACK" : "RESET"];
                        else
                            downActionProperty = dpMapping.NewDp.ActionProperties[dpMapping.GetPropertyName(buttonGadget.Data.SwitchInterface)];
                    }
                    catch
                    {
                    }
                    if (downActionProperty != null)
                    {
                        downDpAction = new ExecuteDataPointAction("onclick", downActionProperty.Name);
                        downDpAction.Reference = ResourceReference.CreateFromDp(downActionProperty.ParentDataPoint);
                    }
                }
                else
                    if (timerButton)
                    {
                        // Timer case: the down state shares the up action and property, so both
                        // states run the same data-point action.
                        downDpAction = dpAction;
                        downActionProperty = actionProperty;
                    }
            }
            // The data point's "Output" value property is handed on for state evaluation, meaning
            // the displayed state follows Output rather than the property the action modifies.
            return CreateButtonGadgetStates(gadgetControl, buttonGadget, dpAction, actionProperty, toBeModifiedProperty, downDpAction, downActionProperty, ((dpMapping != null && dpMapping.NewDp != null) ? (DPValueProperty)dpMapping.NewDp.GetValueProperty("Output") : null), timerButton);
        }

        /// <summary>
        /// Builds the button or switch control, its optional state evaluator, and the up, down and
        /// optional in-between states with their actions. State evaluation exists only when a
        /// modified value property was found: mask actions compare text, non-interactive analog
        /// actions compare numbers, and interactive analog actions get no evaluator.
        /// </summary>
        Control CreateButtonGadgetStates(RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Switch gadgetControl, SchemaButtonGadget buttonGadget, ExecuteDataPointAction dpAction, DPActionProperty actionProperty, DPValueProperty toBeModifiedProperty, ExecuteDataPointAction downDpAction, DPActionProperty downActionProperty, DPValueProperty propertyForEvalution, bool isTimeButton)
        {
            StateEvaluator stateEvaluator = null;
            if (toBeModifiedProperty != null)
            {
                ResourceReferencingEvaluator evaluator = null;
                if(actionProperty is MaskValueActionProperty)
                {
                    // For mask actions the text evaluator maps the up action's mask text to state
                    // 1; a down mask text mapped to state 0 is added further below.
                    TextEvaluator textEvaluator = new TextEvaluator();
                    evaluator = textEvaluator;
                    stateEvaluator = textEvaluator;
                    if (propertyForEvalution != null)
                    {
                        ResourceReference actionReference = ResourceReference.CreateFromDpProperty(propertyForEvalution);
                        textEvaluator.Reference = actionReference;
                    }
                    if (actionProperty != null)
                    {
                        textEvaluator.AddMapping(new TextToStateMapping((actionProperty as MaskValueActionProperty).MaskValue.Text, 1));
                    }
                }
                if (actionProperty is AnalogValueInitActionProperty)
                {
                    // Interactive analog input has no fixed target value to compare against, so no
                    // evaluator is created in that case.
                    if (!(actionProperty as AnalogValueInitActionProperty).InteractiveValueInput)
                    {
                        DoubleValueEvaluator doubleEvaluator = new DoubleValueEvaluator();
                        evaluator = doubleEvaluator;
                        if (actionProperty != null)
                        {
                            // Matches Output against the fixed value with a tolerance of 0.001, so
                            // for a value of 5.0, Output 4.9995 gives state 1 while 4.99 does not.
                            doubleEvaluator.AddMapping(new DoubleToStateMapping(ComparisonOperation.Equal, (actionProperty as AnalogValueInitActionProperty).NonInteractiveValue, 0.001, 1));
                        }
                    }
                }

                // Reached for both evaluator kinds; for a text evaluator this sets the same
                // reference a second time.
                if (evaluator != null)
                {
                    stateEvaluator = evaluator;
                    if (propertyForEvalution != null)
                    {
                        ResourceReference actionReference = ResourceReference.CreateFromDpProperty(propertyForEvalution);
                        evaluator.Reference = actionReference;
                    }
                }
            }

            switch (buttonGadget.Data.ButtonStyle)
            {
                case SchemaButtonGadget.ButtonGadgetStyle.ImageSwitch:
                    // A plain Button is used when there is no usable switch interface and a Switch
                    // otherwise. A Button can be stored in the Switch-typed variable, so Button
                    // derives from Switch.
                    if ((!buttonGadget.Data.IsSwitchButton)||(buttonGadget.Data.SwitchInterface < 0))
                    {
                        gadgetControl = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Button();
                    }
                    else
                    {
                        gadgetControl = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Switch();
                    }
                    break;
                case SchemaButtonGadget.ButtonGadgetStyle.Protective:
                case SchemaButtonGadget.ButtonGadgetStyle.InfraButton:
                    if ((!buttonGadget.Data.IsSwitchButton) || (buttonGadget.Data.SwitchInterface < 0))
                    {
                        gadgetControl = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Button();
                        gadgetControl.Style = m_ButtonStyle;
                    }
                    else
                    {
                        gadgetControl = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Switch();
                        gadgetControl.Style = m_ButtonStyle;
                    }
                    break;
            }
            if (gadgetControl != null)
            {
                gadgetControl.Evaluator = stateEvaluator;
            }
            gadgetControl.GadgetType = "button";

            // Protective buttons get common properties built directly with a Levelbar border and
            // the gadget's own transparency flag; other styles go through CopyCommonProperties
            // with overrides.
            if (buttonGadget.Data.ButtonStyle == SchemaButtonGadget.ButtonGadgetStyle.Protective)
            {
                gadgetControl.CommonProperties = new CommonProperties()
                {
                    X = buttonGadget.BoxData.X,
                    Y = buttonGadget.BoxData.Y,
                    Z = buttonGadget.Layer,
                    Width = buttonGadget.BoxData.Width,
                    Height = buttonGadget.BoxData.Height,
                    BorderStyle = BorderStyle.Levelbar,
                    ForegroundColor = GetColorString(buttonGadget.ViewData.ForeColor),
                    BackgroundColor = GetColorString(buttonGadget.ViewData.BackColor, buttonGadget.ViewData.Transparent),
                    FontFamily = buttonGadget.ViewData.FontName,
                    FontSize = CheckFontSize(buttonGadget.ViewData.FontName, buttonGadget.ViewData.FontSize),
                    FontStyle = GetFontStyle(buttonGadget.ViewData.Font_Style),
                    Visible = buttonGadget.ViewData.Visible
                };
                gadgetControl.Id = buttonGadget.Id.ToString(CultureInfo.InvariantCulture);
                gadgetControl.Name = buttonGadget.Name;
            }
            else
            {
                // InfraButton forces fully transparent foreground and background (alpha 00) and an
                // Inset border; other styles keep their colours, honour the transparency flag only
                // for the background, and cast the legacy border code straight to BorderStyle.
                CopyCommonProperties(buttonGadget, gadgetControl, props =>
                    {
                        props.ForegroundColor = GetColorString(buttonGadget.ViewData.ForeColor, buttonGadget.Data.ButtonStyle == SchemaButtonGadget.ButtonGadgetStyle.InfraButton);
                        props.BackgroundColor = GetColorString(buttonGadget.ViewData.BackColor, (buttonGadget.ViewData.Transparent) || (buttonGadget.Data.ButtonStyle == SchemaButtonGadget.ButtonGadgetStyle.InfraButton));
                        props.BorderStyle = (buttonGadget.Data.ButtonStyle == SchemaButtonGadget.ButtonGadgetStyle.InfraButton) ? BorderStyle.Inset : (BorderStyle)buttonGadget.ViewData.Border;
                        return props;
                    }
                );
            }

            // State order is up, down, then optional in-between; each state's visual comes from
            // GetControlForButtonGadgetState with false, true and null.
            RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.SwitchState state = new SwitchState((int)SwitchId.Up);

            gadgetControl.AddState(state);
            state.Control = GetControlForButtonGadgetState(false, buttonGadget);
            // The up action is attached to the up state whenever it was found, whether or not the
            // control is a switch.
            if (dpAction != null)
            {
                gadgetControl.AddAction(new StateAction((int)SwitchId.Up, dpAction));
            }
            
            state = new SwitchState((int)SwitchId.Down);
            gadgetControl.AddState(state);
            state.Control = GetControlForButtonGadgetState(true, buttonGadget);
            // The down action is attached only for switch buttons, so in the timer case it takes
            // effect only when IsSwitchButton is set while SwitchInterface is negative.
            if ((buttonGadget.Data.IsSwitchButton)&&(downDpAction != null))
            {
                gadgetControl.AddAction(new StateAction((int)SwitchId.Down, downDpAction));
                // Completes the two-way evaluator: the down action's mask text or fixed value maps
                // to state 0, alongside the up mapping to state 1.
                if (gadgetControl.Evaluator is TextEvaluator && downActionProperty is MaskValueActionProperty)
                {
                    (gadgetControl.Evaluator as TextEvaluator).AddMapping(new TextToStateMapping((downActionProperty as MaskValueActionProperty).MaskValue.Text, 0));
                }
                if (gadgetControl.Evaluator is DoubleValueEvaluator && downActionProperty is AnalogValueInitActionProperty)
                {
                    (gadgetControl.Evaluator as DoubleValueEvaluator).AddMapping(new DoubleToStateMapping(ComparisonOperation.Equal, (downActionProperty as AnalogValueInitActionProperty).NonInteractiveValue, 0.001, 0));
                }
            }

            // The in-between state is added for every non-image style, but for image switches only
            // when an in-between image file is named.
            if ((buttonGadget.Data.ButtonStyle != SchemaButtonGadget.ButtonGadgetStyle.ImageSwitch) ||
                (buttonGadget.Data.ImageBetweenFile != null && buttonGadget.Data.ImageBetweenFile.Length > 0))
            {
                state = new SwitchState((int)SwitchId.Moveout);
                gadgetControl.AddState(state);
                state.Control = GetControlForButtonGadgetState(null, buttonGadget);
            }

            return gadgetControl;
        }

        /// <summary>
        /// Returns the visual for one button state: down true means pressed, false released, and
        /// null the in-between state. Protective buttons yield styled text, image switches a
        /// converted picture, InfraButton an invisible text; any other style returns null.
        /// </summary>
        RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Control GetControlForButtonGadgetState(bool? down, SchemaButtonGadget buttonGadget)
        {
            SchemaButtonGadget.ButtonGadgetStyle style = buttonGadget.Data.ButtonStyle;
            switch (style)
            {
                case SchemaButtonGadget.ButtonGadgetStyle.Protective:
                    RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Text text = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Text(buttonGadget.Data.Text);
                    // Part id 1 makes the text's Id "<gadget id>.1" and Name "<name>-part1"; X/Y
                    // stay null and size is dropped, so the text sits relative to its parent
                    // state.
                    CopyCommonProperties(buttonGadget, text, true, true, true, 1, props =>
                    {
                        // Pressed and in-between states use the border returned for the Levelbar
                        // code, and each gets its own fixed opaque colour pair; the released state
                        // keeps the plain Levelbar border.
                        if ((down == null) || ((down != null) && (down.Value == true)))
                        {
                            props.BorderStyle = GetOppositeBorderStyle((short)BorderStyle.Levelbar);
                            if (down == null)
                            {
                                props.BackgroundColor = "#FF880000";
                                props.ForegroundColor = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ColorHelper.WhiteColor;
                            }
                            else
                            {
                                props.BackgroundColor = "#FFC0DCC0";
                                props.ForegroundColor = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ColorHelper.BlackColor;
                            }
                        }
                        else
                            props.BorderStyle = BorderStyle.Levelbar;
                        // Bold is added only for the pressed state, on top of the gadget's own
                        // font style.
                        if ((down != null)&&(down == true))
                        {
                            props.FontStyle |= RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.FontStyle.Bold;
                        }
                        return props;
                    });
                    text.HorizontalAlignment = GetHAlign(buttonGadget.Data.HAlign);
                    text.VerticalAlignment = GetVAlign(buttonGadget.Data.VAlign);
                    return text;
                case SchemaButtonGadget.ButtonGadgetStyle.ImageSwitch:
                    // Chooses the image for the state: pressed uses ImageDownFile, released
                    // ImageUpFile and in-between ImageBetweenFile. Only the file name is kept and
                    // then joined to the bitmap source directory.
                    string file = Path.GetFileName((down != null) ? ((bool)down ? buttonGadget.Data.ImageDownFile : buttonGadget.Data.ImageUpFile) : buttonGadget.Data.ImageBetweenFile);
                    // The converted file name returned by ConvertBitmap is what the picture
                    // control references.
                    file = SchemaConverter.ConvertBitmap(m_ProjectId, m_Page.Id, m_BitmapSourcePath + Path.DirectorySeparatorChar + file, m_BitmapOutputPath, System.Windows.Media.Color.FromRgb(255, 255, 255), buttonGadget.ViewData.Transparent, true, false, 0, 0, -1, -1);
                    RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Picture pic = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Picture(file, true, false, 0);
                    CopyCommonProperties(buttonGadget, pic, true, true, false, 1);
                    return pic;
                case SchemaButtonGadget.ButtonGadgetStyle.InfraButton:
                    // The suffixed text is then made transparent and invisible by
                    // ReplicateCommonProperties, with position, size and border reset.
                    RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Text invisibleText = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Text(buttonGadget.Data.Text + "[invisible]");
                    CopyCommonProperties(buttonGadget, invisibleText, true, true, true, 1);
                    invisibleText.CommonProperties = ReplicateCommonProperties(invisibleText.CommonProperties, true, true, true, true, true);
                    return invisibleText;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps legacy border codes 0 through 5 to BorderStyle members, and every other code to
        /// Outset. It is called with the Levelbar member cast to short, so its result depends on
        /// that member's numeric value.
        /// </summary>
        RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.BorderStyle GetOppositeBorderStyle(short bStyle)
        {
            switch (bStyle)
            {
                case 0:
                    return BorderStyle.None;
                case 1:
                    return BorderStyle.Outset;
                case 2:
                    return BorderStyle.Ridged;
                case 3:
                    return BorderStyle.Inset;
                case 4:
                    return BorderStyle.Levelbar;
                case 5:
                    return BorderStyle.Groove;
                default:
                    return BorderStyle.Outset;
            }
        }


        public void OnVisited(SchemaButtonGadget buttonGadget)
        {
        }

        /// <summary>
        /// Exposes the page being filled, including the canvas that the constructor created.
        /// </summary>
        internal Page Page
        {
            get
            {
                return m_Page;
            }
        }

        /// <summary>
        /// Stores the conversion context, optionally loads the link mapping file, and creates the
        /// page's view box sized to the schema with a transparent canvas as its graphics root. The
        /// canvas must exist before any gadget is visited because every OnVisiting handler adds to
        /// it.
        /// </summary>
        public SchemaConverterVisitor(Schema rcSchema, Page page, DataPointTracker dpTracker, NameGuidTracker schemaTracker, string bitmapSourcePath, string bitmapOutputPath, 
            NameGuidTracker chartTracker, DataPointTrackers dpTrackers, bool useAlvoTixAlarmDpCore, RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ButtonStyle buttonStyle, 
            string baseOutputPath, Guid projectId, string schemaLinksMappingFile)
            : base(false)
        {
            m_Page = page;
            m_DpTracker = dpTracker;
            m_DpTrackers = dpTrackers;
            m_SchemaTracker = schemaTracker;
            m_ChartTracker = chartTracker;
            m_BitmapSourcePath = bitmapSourcePath;
            m_BitmapOutputPath = bitmapOutputPath;
            m_UseAlvoTixAlarmDpCore = useAlvoTixAlarmDpCore;
            m_ButtonStyle = buttonStyle;
            m_BaseOutputPath = baseOutputPath;
            m_ProjectId = projectId;

            // Both null and empty mean there is no mapping file; with no file the list stays null
            // and link gadgets use their raw target.
            if(schemaLinksMappingFile != String.Empty && schemaLinksMappingFile != null)
            {
                try
                {
                    // Each line is split on ';' into key and target, with the key upper-cased
                    // using the invariant culture so lookups ignore case. A line such as "Plan1;x"
                    // stores the key "PLAN1".
                    using (StreamReader sr = File.OpenText(schemaLinksMappingFile))
                    {
                        // The list is created only after the file opens. A line without ';' throws
                        // on index 1, which ends reading but keeps the pairs already added; a file
                        // that cannot be opened leaves the field null.
                        m_SchemaLinksMapping = new List<Tuple<string, string>>();

                        while (!sr.EndOfStream)
                        {
                            string[] tupleElements = sr.ReadLine().Split(new char[] { ';' });
                            m_SchemaLinksMapping.Add(Tuple.Create(tupleElements[0].ToUpperInvariant(), tupleElements[1]));
                        }
                    }
                }
                catch
                {
    
                }
            }

            // The view box and canvas take the schema's width and height, with the canvas at X, Y
            // and Z of 0 so gadget coordinates stay absolute.
            m_Page.ViewBox = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.ViewBox(rcSchema.Width, rcSchema.Height);
            RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Canvas canvas = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Canvas();
            {
                canvas.CommonProperties = new CommonProperties()
                {
                    X = 0,
                    Y = 0,
                    Z = 0,
                    Width = rcSchema.Width,
                    Height = rcSchema.Height,
                    BackgroundColor = ColorHelper.TransparentColor,
                    ForegroundColor = ColorHelper.BlackColor,
                    Visible = true,
                    BorderStyle = null,
                    FontFamily = String.Empty,
                    FontSize = null,
                    FontStyle = null
                };
                m_Page.ViewBox.Graphics = canvas;
            }
        }

        /// <summary>
        /// Default copy: absolute position and size, the gadget's own border, no part suffix and no
        /// overrides.
        /// </summary>
        private void CopyCommonProperties(SchemaGadget rcGadget, RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Control newSchemaControl)
        {
            CopyCommonProperties(rcGadget, newSchemaControl, false, false, false, null);
        }

        /// <summary>
        /// Builds CommonProperties from the legacy gadget, then lets modifyProps override any
        /// field, then sets Id and Name. zeroXAndY leaves X and Y null instead of setting them to
        /// 0, noSize leaves width and height null, and noBorder replaces the gadget's border with
        /// code 3. With a partId, gadget Id 42 and Name "Valve" become "42.1" and "Valve-part1";
        /// without one they are copied as they are.
        /// </summary>
        internal static void CopyCommonProperties(SchemaGadget rcGadget, RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Control newSchemaControl, bool zeroXAndY, bool noBorder, bool noSize, int? partId, Func<CommonProperties, CommonProperties> modifyProps = null)
        {
            CommonProperties commonProperties = new CommonProperties()
            {
                X = (zeroXAndY) ? null : (double?)rcGadget.BoxData.X,
                Y = (zeroXAndY) ? null : (double?)rcGadget.BoxData.Y,
                Z = (double)rcGadget.Layer,
                Width = (noSize) ? null : (double?)rcGadget.BoxData.Width,
                Height = (noSize) ? null : (double?)rcGadget.BoxData.Height,
                BorderStyle = (BorderStyle)((noBorder) ? 3 /*BorderStyle.Inset*/ : rcGadget.ViewData.Border),
                ForegroundColor = GetColorString(rcGadget.ViewData.ForeColor),
                BackgroundColor = GetColorString(rcGadget.ViewData.BackColor, rcGadget.ViewData.Transparent),
                FontFamily = rcGadget.ViewData.FontName,
                FontSize = CheckFontSize(rcGadget.ViewData.FontName, rcGadget.ViewData.FontSize),
                FontStyle = GetFontStyle(rcGadget.ViewData.Font_Style),
                Visible = rcGadget.ViewData.Visible                
            };
            if (modifyProps != null)
            {
                // The delegate's return value replaces the properties, so a delegate may return a
                // different object as well as mutate this one.
                commonProperties = modifyProps(commonProperties);
            }
            newSchemaControl.CommonProperties = commonProperties;
            newSchemaControl.Id = (partId.HasValue) ? String.Format("{0}.{1}", rcGadget.Id, partId.Value) : rcGadget.Id.ToString(CultureInfo.InvariantCulture);
            newSchemaControl.Name = (partId.HasValue) ? String.Format("{0}-part{1}", rcGadget.Name, partId.Value) : rcGadget.Name;
        }

        internal static void CopyCommonProperties(SchemaGadget rcGadget, RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Control newSchemaControl, Func<CommonProperties, CommonProperties> modifyProps)
        {
            CopyCommonProperties(rcGadget, newSchemaControl, false, false, false, null, modifyProps);
        }

        /// <summary>
        /// Copies an existing CommonProperties into a new object, optionally clearing X/Y and size,
        /// forcing the border to Inset, making the background fully transparent, or hiding the
        /// control. Z, fonts and foreground colour are always kept.
        /// </summary>
        internal static CommonProperties ReplicateCommonProperties(CommonProperties source, bool noPosition, bool noBorder, bool noSize, bool forceSetTransparent, bool forceSetInvisible)
        {
            return new CommonProperties()
            {
                X = (noPosition)?null:source.X,
                Y = (noPosition) ? null : source.Y,
                Z = source.Z,
                Width = (noSize) ? null : source.Width,
                Height = (noSize) ? null : source.Height,
                BorderStyle = (noBorder) ? BorderStyle.Inset : source.BorderStyle,
                ForegroundColor = source.ForegroundColor,
                BackgroundColor = (forceSetTransparent)?SetColorTransparent(source.BackgroundColor):source.BackgroundColor,
                FontFamily = source.FontFamily,
                FontSize = source.FontSize,
                FontStyle = source.FontStyle,
                Visible = (forceSetInvisible) ? false : source.Visible
            };
        }

        /// <summary>
        /// Expects the "#AARRGGBB" form produced by GetColorString and replaces the alpha digits
        /// with 00, so "#FF102030" becomes "#00102030". A null or too-short string throws inside
        /// the try and is returned unchanged.
        /// </summary>
        static string SetColorTransparent(string color)
        {
            string newColor = color;
            try
            {
                newColor = String.Format("#00{0}", color.Substring(3));
            }
            catch
            {

            }
            return newColor;
        }

        /// <summary>
        /// Translates System.Drawing font flags into the schema font flags, starting from Normal.
        /// Bold, Italic, Strikeout (as LineThrough) and Underline are each ORed in when set.
        /// </summary>
        static RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.FontStyle? GetFontStyle(System.Drawing.FontStyle fontStyle)
        {
            RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.FontStyle? fStyle = (RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.FontStyle)RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.FontStyle.Normal;
            if ((fontStyle & System.Drawing.FontStyle.Bold) == System.Drawing.FontStyle.Bold)
                fStyle |= RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.FontStyle.Bold;
            if ((fontStyle & System.Drawing.FontStyle.Italic) == System.Drawing.FontStyle.Italic)
                fStyle |= RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.FontStyle.Italic;
            // System.Drawing.FontStyle.Regular is zero, so this test holds for every input and
            // Regular is added to each result.
            if ((fontStyle & System.Drawing.FontStyle.Regular) == 0)
                fStyle |= RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.FontStyle.Regular;
            if ((fontStyle & System.Drawing.FontStyle.Strikeout) == System.Drawing.FontStyle.Strikeout)
                fStyle |= RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.FontStyle.LineThrough;
            if ((fontStyle & System.Drawing.FontStyle.Underline) == System.Drawing.FontStyle.Underline)
                fStyle |= RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.FontStyle.Underline;
            return fStyle;
        }

        /// <summary>
        /// Raises small sizes to a minimum for a few font families and otherwise returns the size
        /// unchanged. The test is a substring check of the family name inside a fixed string, so
        /// "Courier" or "System" below 10 give 10, and a family such as "Serif" matches "MS Serif"
        /// with a minimum of 6. Empty or null names skip all checks.
        /// </summary>
        public static int CheckFontSize(string fontFamily, short fontSize)
        {
            if (fontFamily != null && fontFamily.Length > 0)
            {
                if (("Courier, System").Contains(fontFamily) && (fontSize < 10))
                    return 10;
                if (("MS Serif").Contains(fontFamily) && (fontSize < 6))
                    return 6;
                if (("MS Sans Serif").Contains(fontFamily) && (fontSize < 8))
                    return 8;
                if (("Terminal").Contains(fontFamily) && (fontSize < 5))
                    return 5;
            }
            return fontSize;
        }

        /// <summary>
        /// Carries alpha, red, green and blue over unchanged between the two colour types.
        /// </summary>
        public static System.Windows.Media.Color GetColor(System.Drawing.Color col)
        {
            return System.Windows.Media.Color.FromArgb(col.A, col.R, col.G, col.B);
        }

        public static string GetColorString(System.Drawing.Color col)
        {
            return GetColorString(col, false);
        }

        /// <summary>
        /// Formats a colour as "#AARRGGBB" in upper-case hex; transparent forces alpha to 00.
        /// Colour (255, 16, 32, 48) gives "#FF102030", or "#00102030" when transparent.
        /// </summary>
        public static string GetColorString(System.Drawing.Color col, bool transparent)
        {
            return String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", (transparent) ? 0 : col.A, col.R, col.G, col.B);
        }

        public static System.Windows.Point GetPoint(System.Drawing.Point point)
        {
            return new  System.Windows.Point(point.X, point.Y);
        }

        /// <summary>
        /// Builds the extension control (chart, heating curve or placeholder) and appends it to the
        /// page canvas.
        /// </summary>
        public bool OnVisiting(SchemaExtGadget extGadget)
        {
            m_Page.ViewBox.Graphics.AddChild(GenerateSchemaGadgetControl(extGadget));
            return false;
        }

        /// <summary>
        /// Chooses the control from the extension kind: Chart becomes a Graph with lines and
        /// optional QH parameters, Curve a heating curve with reference points, and Template or any
        /// other kind a placeholder carrying the template text.
        /// </summary>
        RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Control GenerateSchemaGadgetControl(SchemaExtGadget extGadget)
        {
            switch (extGadget.Data.Kind)
            {
                case SchemaExtGadget.ExtGadgetKind.Chart:
                    {
                        // QH charts get the Qh graph kind and all others Synthesized; TimeLength
                        // is also applied later as the template duration in seconds.
                        RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Graph graphControl =
                            new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Graph(
                                (extGadget.Data.Graph.ShowQH ? RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.GraphKind.Qh :
                                    RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.GraphKind.Synthesized),
                                extGadget.Data.Graph.TimeLength);
                        graphControl.GadgetType = "ext";
                        graphControl.ShowLegend = extGadget.Data.Graph.ShowLegend;
                        // Supplies the Id and Name; the CommonProperties from this call are
                        // replaced below by properties that use the chart's own background colour.
                        CopyCommonProperties(extGadget, graphControl);
                        try
                        {
                            // Loads the chart template from <base>scada\projects\<project
                            // id>\charts\<chart guid>.chart, with the GUID found by the template's
                            // file name without extension. Any failure, including a missing file,
                            // is swallowed and leaves the graph without a template.
                            RALROVO.SCADA.Shared.History.Chart.ChartTemplate template = new RalrovoXmlSerializer(m_BaseOutputPath + "scada\\projects\\" + m_ProjectId + @"\charts\" + m_ChartTracker.GetId(m_ProjectId, Path.GetFileNameWithoutExtension(extGadget.Data.Template)) + ".chart", (SerializationParameters)null).ReadRoot<RALROVO.SCADA.Shared.History.Chart.ChartTemplate>("http://dev.jalmedor.eu/scada/charts", "chartTemplate", (object[])null);
                            graphControl.SourceTemplate = new Uri(String.Format("chart://{0}/{1}", m_ProjectId, template.Id));
                            graphControl.Template = template;
                            // The duration is set on the loaded template, so each conversion
                            // overrides the template's stored duration with the gadget's time
                            // length.
                            graphControl.Template.Options.Duration = TimeSpan.FromSeconds(extGadget.Data.Graph.TimeLength);
                        }
                        catch (Exception)
                        {
                        }
                        // Uses the graph's BackgroundColor without the gadget's transparency flag,
                        // so the chart background is always opaque as stored.
                        graphControl.CommonProperties = new CommonProperties()
                        {
                            X = (double)extGadget.BoxData.X,
                            Y = (double)extGadget.BoxData.Y,
                            Z = (double)extGadget.Layer,
                            Width = (double)extGadget.BoxData.Width,
                            Height = (double)extGadget.BoxData.Height,
                            BorderStyle = (BorderStyle)extGadget.ViewData.Border,
                            ForegroundColor = GetColorString(extGadget.ViewData.ForeColor),
                            BackgroundColor = GetColorString(extGadget.Data.Graph.BackgroundColor),
                            FontFamily = extGadget.ViewData.FontName,
                            FontSize = CheckFontSize(extGadget.ViewData.FontName, extGadget.ViewData.FontSize),
                            FontStyle = GetFontStyle(extGadget.ViewData.Font_Style),
                            Visible = extGadget.ViewData.Visible
                        };
                        // The five QH data points are resolved independently; each unresolved one
                        // simply becomes a null reference in QhParams.
                        if (extGadget.Data.Graph.ShowQH)
                        {
                            DataPoint qhDp = null;
                            DataPoint qhReqdDp = null;
                            DataPoint qhTimerDp = null;
                            DataPoint qhIntLengthDp = null;
                            DataPoint qhActLoadDp = null;
                            DataPointMapping dpMapping = m_DpTracker.GetMapping(extGadget.Data.Graph.QhParams.QhDpEquip, extGadget.Data.Graph.QhParams.QhDpGroup, extGadget.Data.Graph.QhParams.QhDpNumber);
                            if (dpMapping != null)
                                qhDp = dpMapping.NewDp;
                            dpMapping = m_DpTracker.GetMapping(extGadget.Data.Graph.QhParams.QhReqdDpEquip, extGadget.Data.Graph.QhParams.QhReqdDpGroup, extGadget.Data.Graph.QhParams.QhReqdDpNumber);
                            if (dpMapping != null)
                                qhReqdDp = dpMapping.NewDp;
                            dpMapping = m_DpTracker.GetMapping(extGadget.Data.Graph.QhParams.QhTimerDpEquip, extGadget.Data.Graph.QhParams.QhTimerDpGroup, extGadget.Data.Graph.QhParams.QhTimerDpNumber);
                            if (dpMapping != null)
                                qhTimerDp = dpMapping.NewDp;
                            dpMapping = m_DpTracker.GetMapping(extGadget.Data.Graph.QhParams.QhIntLengthDpEquip, extGadget.Data.Graph.QhParams.QhIntLengthDpGroup, extGadget.Data.Graph.QhParams.QhIntLengthDpNumber);
                            if (dpMapping != null)
                                qhIntLengthDp = dpMapping.NewDp;
                            dpMapping = m_DpTracker.GetMapping(extGadget.Data.Graph.QhParams.QhActLoadDpEquip, extGadget.Data.Graph.QhParams.QhActLoadDpGroup, extGadget.Data.Graph.QhParams.QhActLoadDpNumber);
                            if (dpMapping != null)
                                qhActLoadDp = dpMapping.NewDp;
    
                            graphControl.QhParams = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.GraphQhParams()
                            {
                                Description = extGadget.Data.Graph.QhParams.Description,
                                Units = extGadget.Data.Graph.QhParams.QhUnits,
                                IntervalFixed = extGadget.Data.Graph.QhParams.QhIntervalFixed,
                                IntervalLength = extGadget.Data.Graph.QhParams.QhIntervalLength,
                                Reqd = extGadget.Data.Graph.QhParams.QhReqd,
                                ReqdFixed = extGadget.Data.Graph.QhParams.QhReqdFixed,
                                QhDp = (qhDp != null) ? RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ResourceReference.CreateFromDp(qhDp) : null,
                                QhReqdDp = (qhReqdDp != null) ? RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ResourceReference.CreateFromDp(qhReqdDp) : null,
                                QhTimerDp = (qhTimerDp != null) ? RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ResourceReference.CreateFromDp(qhTimerDp) : null,
                                QhIntLengthDp = (qhIntLengthDp != null) ? RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ResourceReference.CreateFromDp(qhIntLengthDp) : null,
                                QhActLoadDp = (qhActLoadDp != null) ? RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ResourceReference.CreateFromDp(qhActLoadDp) : null
                            };
                        }
                        // Each line binds to its data point's "Output" property. An unmapped data
                        // point skips the line, but a mapped one without a usable Output throws an
                        // ArgumentException that propagates out of OnVisiting.
                        foreach (SchemaExtGadgetGraphLine sgl in extGadget.Data.Graph.Lines)
                        {
                            DataPointMapping dpMapping = m_DpTracker.GetMapping(sgl.Equip, sgl.Group, sgl.Number);
                            if (dpMapping != null)
                            {
                                try
                                {
                                    graphControl.AddLine(new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.GraphLine(RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ResourceReference.CreateFromDpProperty(dpMapping.NewDp.GetValueProperty("Output")), GetColorString(sgl.Color), sgl.FixedYAxis, sgl.FixedYAxisMin, sgl.FixedYAxisMax));
                                }
                                catch
                                {
                                    throw new ArgumentException(String.Format("Could not find output property for DP {0}.{1}.{2}", sgl.Equip, sgl.Group, sgl.Number));
                                }
                            }
                         }
                        return graphControl;
                    }
                case SchemaExtGadget.ExtGadgetKind.Curve:
                    {
                        // Curve conversion repeats FillHeatingCurve but also sets common
                        // properties, and it reads Eqt.Lines without a null check.
                        RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.HeatingCurve curveControl = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.HeatingCurve("eqt");
                        // Sets Id and Name; the explicit properties below then replace
                        // CommonProperties, with Eqt.BackgroundColor used as the background.
                        CopyCommonProperties(extGadget, curveControl);

                        curveControl.CommonProperties = new CommonProperties()
                        {
                            X = (double)extGadget.BoxData.X,
                            Y = (double)extGadget.BoxData.Y,
                            Z = (double)extGadget.Layer,
                            Width = (double)extGadget.BoxData.Width,
                            Height = (double)extGadget.BoxData.Height,
                            BorderStyle = (BorderStyle)extGadget.ViewData.Border,
                            ForegroundColor = GetColorString(extGadget.ViewData.ForeColor),
                            BackgroundColor = GetColorString(extGadget.Data.Eqt.BackgroundColor, extGadget.ViewData.Transparent),
                            FontFamily = extGadget.ViewData.FontName,
                            FontSize = CheckFontSize(extGadget.ViewData.FontName, extGadget.ViewData.FontSize),
                            FontStyle = GetFontStyle(extGadget.ViewData.Font_Style),
                            Visible = extGadget.ViewData.Visible
                        };


                        curveControl.BackgroundColor = GetColorString(extGadget.Data.Eqt.BackgroundColor);
                        curveControl.GridColor = GetColorString(extGadget.Data.Eqt.GridColor);
                        curveControl.ZeroGridColor = GetColorString(extGadget.Data.Eqt.ZeroGridColor);
                        curveControl.LegendColor = GetColorString(extGadget.Data.Eqt.LegendColor);
                        curveControl.MinX = extGadget.Data.Eqt.MinX;
                        curveControl.MaxX = extGadget.Data.Eqt.MaxX;
                        curveControl.MinY = extGadget.Data.Eqt.MinY;
                        curveControl.MaxY = extGadget.Data.Eqt.MaxY;
                                    
                        DataPointMapping dpMapping = m_DpTracker.GetMapping(extGadget.Data.Eqt.CurrOutsideEquip, extGadget.Data.Eqt.CurrOutsideGroup, extGadget.Data.Eqt.CurrOutsideNumber);
                        // A reference is set only when the mapping exists and has an Output
                        // property; otherwise that temperature reference stays unset.
                        if (dpMapping != null && dpMapping.NewDp.GetValueProperty("Output") != null)
                            curveControl.CurrentOutsideTemperatureReference = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ResourceReference.CreateFromDpProperty(dpMapping.NewDp.GetValueProperty("Output"));
                    
                        dpMapping = m_DpTracker.GetMapping(extGadget.Data.Eqt.CurrOutputEquip, extGadget.Data.Eqt.CurrOutputGroup, extGadget.Data.Eqt.CurrOutputNumber);
                        if (dpMapping != null && dpMapping.NewDp.GetValueProperty("Output") != null)
                            curveControl.CurrentOutputTemperatureReference = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ResourceReference.CreateFromDpProperty(dpMapping.NewDp.GetValueProperty("Output"));
                    
                        dpMapping = m_DpTracker.GetMapping(extGadget.Data.Eqt.OutMaxEquip, extGadget.Data.Eqt.OutMaxGroup, extGadget.Data.Eqt.OutMaxNumber);
                        if (dpMapping != null && dpMapping.NewDp.GetValueProperty("Output") != null)
                            curveControl.OutputMaxTemperatureReference = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ResourceReference.CreateFromDpProperty(dpMapping.NewDp.GetValueProperty("Output"));
                    
                        dpMapping = m_DpTracker.GetMapping(extGadget.Data.Eqt.OutMinEquip, extGadget.Data.Eqt.OutMinGroup, extGadget.Data.Eqt.OutMinNumber);
                        if (dpMapping != null && dpMapping.NewDp.GetValueProperty("Output") != null)
                            curveControl.OutputMinTemperatureReference = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ResourceReference.CreateFromDpProperty(dpMapping.NewDp.GetValueProperty("Output"));

                        foreach (SchemaExtGadgetEqtLine line in extGadget.Data.Eqt.Lines)
                        {
                            RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.HeatingCurveLine hcLine = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.HeatingCurveLine();
                            hcLine.Points = new List<RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.HeatingCurvePoint>();
                            hcLine.LineColor = GetColorString(line.LineColor);
                            hcLine.PointColor = GetColorString(line.PointColor);
                            // A point is added only when both its X and Y data points map. A
                            // missing mapping drops just that point, while a mapped data point
                            // without Output aborts with an ArgumentException.
                            foreach (SchemaExtGadgetEqtPoint point in line.Points)
                            {
                                DataPointMapping dpMappingX = m_DpTracker.GetMapping(point.XEquip, point.XGroup, point.XNumber);
                                DataPointMapping dpMappingY = m_DpTracker.GetMapping(point.YEquip, point.YGroup, point.YNumber);
                                if (dpMappingX != null && dpMappingY != null)
                                {
                                    try
                                    {
                                        hcLine.Points.Add(new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.HeatingCurvePoint()
                                        {
                                            Order = point.Order,
                                            XResource = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ResourceReference.CreateFromDpProperty(dpMappingX.NewDp.GetValueProperty("Output")),
                                            YResource = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ResourceReference.CreateFromDpProperty(dpMappingY.NewDp.GetValueProperty("Output"))
                                        });
                                    }
                                    catch
                                    {
                                        throw new ArgumentException(String.Format("Could not find output property for DP [{0}.{1}.{2}] or [{3}.{4}.{5}]", point.XEquip, point.XGroup, point.XNumber, point.YEquip, point.YGroup, point.YNumber));
                                    }
                                }

                            }
                            curveControl.AddLine(hcLine);
                        }
                        return curveControl;
                    }
                case SchemaExtGadget.ExtGadgetKind.Template:
                default:
                    {
                        // Unsupported extensions keep their position and style but carry only the
                        // template text as content.
                        RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Dummy dummyControl = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Dummy();
                        dummyControl.GadgetType = "ext";
                        CopyCommonProperties(extGadget, dummyControl);
                        dummyControl.Content = extGadget.Data.Template;
                        return dummyControl;
                    }
            }
        }

        public void OnVisited(SchemaExtGadget textGadget)
        {
        }

        /// <summary>
        /// Fills an existing heating-curve control from curve settings: colours, axis ranges, four
        /// optional temperature references and the lines of X/Y reference points. Used for
        /// heating-curve popups opened from map gadgets. A null line collection leaves the curve
        /// without lines.
        /// </summary>
        internal void FillHeatingCurve(RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.HeatingCurve heatingCurve, SchemaExtGadgetEqt eqt, SchemaGadget gadget)
        {
            heatingCurve.BackgroundColor = GetColorString(eqt.BackgroundColor);
            heatingCurve.GridColor = GetColorString(eqt.GridColor);
            heatingCurve.ZeroGridColor = GetColorString(eqt.ZeroGridColor);
            heatingCurve.LegendColor = GetColorString(eqt.LegendColor);
            heatingCurve.MinX = eqt.MinX;
            heatingCurve.MaxX = eqt.MaxX;
            heatingCurve.MinY = eqt.MinY;
            heatingCurve.MaxY = eqt.MaxY;
                                    
            // Each reference is taken from the default tracker and set only when the data point
            // has an "Output" property.
            DataPointMapping dpMapping = m_DpTracker.GetMapping(eqt.CurrOutsideEquip, eqt.CurrOutsideGroup, eqt.CurrOutsideNumber);
            if (dpMapping != null && dpMapping.NewDp.GetValueProperty("Output") != null)
            {
                heatingCurve.CurrentOutsideTemperatureReference = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ResourceReference.CreateFromDpProperty(dpMapping.NewDp.GetValueProperty("Output"));
            }
            
            dpMapping = m_DpTracker.GetMapping(eqt.CurrOutputEquip, eqt.CurrOutputGroup, eqt.CurrOutputNumber);
            if (dpMapping != null && dpMapping.NewDp.GetValueProperty("Output") != null)
            {
                heatingCurve.CurrentOutputTemperatureReference = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ResourceReference.CreateFromDpProperty(dpMapping.NewDp.GetValueProperty("Output"));
            }
            
            dpMapping = m_DpTracker.GetMapping(eqt.OutMaxEquip, eqt.OutMaxGroup, eqt.OutMaxNumber);
            if (dpMapping != null && dpMapping.NewDp.GetValueProperty("Output") != null)
            {
                heatingCurve.OutputMaxTemperatureReference = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ResourceReference.CreateFromDpProperty(dpMapping.NewDp.GetValueProperty("Output"));
            }
            
            dpMapping = m_DpTracker.GetMapping(eqt.OutMinEquip, eqt.OutMinGroup, eqt.OutMinNumber);
            if (dpMapping != null && dpMapping.NewDp.GetValueProperty("Output") != null)
            {
                heatingCurve.OutputMinTemperatureReference = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ResourceReference.CreateFromDpProperty(dpMapping.NewDp.GetValueProperty("Output"));
            }

            if (eqt.Lines != null)
            {
                foreach (SchemaExtGadgetEqtLine line in eqt.Lines)
                {
                    RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.HeatingCurveLine hcLine = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.HeatingCurveLine();
                    hcLine.Points = new List<RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.HeatingCurvePoint>();
                    hcLine.LineColor = GetColorString(line.LineColor);
                    hcLine.PointColor = GetColorString(line.PointColor);
                    // Points keep their source Order; a point whose X or Y data point is unmapped
                    // is skipped silently.
                    foreach (SchemaExtGadgetEqtPoint point in line.Points)
                    {
                        DataPointMapping dpMappingX = m_DpTracker.GetMapping(point.XEquip, point.XGroup, point.XNumber);
                        DataPointMapping dpMappingY = m_DpTracker.GetMapping(point.YEquip, point.YGroup, point.YNumber);
                        if (dpMappingX != null && dpMappingY != null)
                        {
                            try
                            {
                                hcLine.Points.Add(new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.HeatingCurvePoint()
                                {
                                    Order = point.Order,
                                    XResource = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ResourceReference.CreateFromDpProperty(dpMappingX.NewDp.GetValueProperty("Output")),
                                    YResource = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ResourceReference.CreateFromDpProperty(dpMappingY.NewDp.GetValueProperty("Output"))
                                });
                            }
                            catch
                            {
                                // Unlike a missing mapping, a mapped data point lacking Output
                                // stops the whole conversion with both addresses in the message.
                                throw new ArgumentException(String.Format("Could not find output property for DP [{0}.{1}.{2}] or [{3}.{4}.{5}]", point.XEquip, point.XGroup, point.XNumber, point.YEquip, point.YGroup, point.YNumber));
                            }
                        }
                    }
                    heatingCurve.AddLine(hcLine);
                }
            }
        }

        /// <summary>
        /// Builds the line control and appends it; for right-angled lines the first segment has
        /// already been appended inside the generator.
        /// </summary>
        public bool OnVisiting(SchemaLineGadget lineGadget)
        {
            m_Page.ViewBox.Graphics.AddChild(GenerateSchemaGadgetControl(lineGadget));
            return false;
        }

        /// <summary>
        /// Converts a line gadget. When Rangle is set and the endpoints differ on both axes, it
        /// draws an L-shaped connector as two axis-aligned segments: the first is added to the page
        /// canvas directly and the second is returned. Otherwise a single straight line is set up
        /// by SetupLine.
        /// </summary>
        Control GenerateSchemaGadgetControl(SchemaLineGadget lineGadget)
        {
            if ((lineGadget.Data.Rangle == true) && (lineGadget.Data.StartX != lineGadget.Data.EndX) && (lineGadget.Data.StartY != lineGadget.Data.EndY))
            {
                RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGrid broderGrid = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGrid();

                CopyCommonProperties(lineGadget, broderGrid);

                RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Line firstLine = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Line();
                // Endpoints are offsets inside the gadget box, so box (100,50) with start (0,0)
                // gives the absolute point (100,50).
                firstLine.PointFrom = new System.Windows.Point(lineGadget.BoxData.X + lineGadget.Data.StartX, lineGadget.BoxData.Y + lineGadget.Data.StartY);
                // Horizontal-first runs from the start to (endX, startY), and vertical-first runs
                // to (startX, endY).
                firstLine.PointTo = new System.Windows.Point((!lineGadget.Data.StartVertically) ? lineGadget.BoxData.X + lineGadget.Data.EndX : firstLine.PointFrom.X, (!lineGadget.Data.StartVertically) ? firstLine.PointFrom.Y : lineGadget.BoxData.Y + lineGadget.Data.EndY);
                firstLine.Thickness = (int)lineGadget.Data.Thickness;
                // The box is padded by the thickness on each side of the minimum, and each
                // dimension is at least twice the thickness. Box (100,50), start (0,0), end
                // (40,30), thickness 2, horizontal first: the segment (100,50)-(140,50) gives X
                // 98, Y 48, width 40, height 4.
                firstLine.CommonProperties = new CommonProperties()
                {
                    X = Math.Min(firstLine.PointFrom.X, firstLine.PointTo.X) - lineGadget.Data.Thickness,
                    Y = Math.Min(firstLine.PointFrom.Y, firstLine.PointTo.Y) - lineGadget.Data.Thickness,
                    Z = lineGadget.Layer,
                    Width = Math.Max(Math.Abs(firstLine.PointTo.X - firstLine.PointFrom.X), lineGadget.Data.Thickness * 2),
                    Height = Math.Max(Math.Abs(firstLine.PointTo.Y - firstLine.PointFrom.Y), lineGadget.Data.Thickness * 2),
                    BorderStyle = null,
                    ForegroundColor = GetColorString(lineGadget.ViewData.ForeColor),
                    BackgroundColor = GetColorString(lineGadget.ViewData.BackColor, true),
                    FontFamily = lineGadget.ViewData.FontName,
                    FontSize = (int)lineGadget.ViewData.FontSize,
                    FontStyle = GetFontStyle(lineGadget.ViewData.Font_Style),
                    Visible = lineGadget.ViewData.Visible
                };
                firstLine.Id = lineGadget.Id.ToString();
                firstLine.Name = lineGadget.Name;
                // Added here because the method can return only one control; this also happens
                // when the generator is called for an animation frame, so the first segment then
                // goes to the page canvas, not the frame.
                m_Page.ViewBox.Graphics.AddChild(firstLine);

                firstLine = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Line();
                // The second segment starts at the corner the first one ended on and runs to the
                // end point; in the example it is (140,50)-(140,80), giving X 138, Y 48, width 4,
                // height 30.
                firstLine.PointFrom = new System.Windows.Point(((!lineGadget.Data.StartVertically) ? lineGadget.BoxData.X + lineGadget.Data.EndX : lineGadget.BoxData.X + lineGadget.Data.StartX), ((!lineGadget.Data.StartVertically) ? lineGadget.BoxData.Y + lineGadget.Data.StartY : lineGadget.BoxData.Y + lineGadget.Data.EndY));
                firstLine.PointTo = new System.Windows.Point(lineGadget.BoxData.X + lineGadget.Data.EndX, lineGadget.BoxData.Y + lineGadget.Data.EndY);
                firstLine.Thickness = (int)lineGadget.Data.Thickness;
                firstLine.CommonProperties = new CommonProperties()
                {
                    X = Math.Min(firstLine.PointFrom.X, firstLine.PointTo.X) - lineGadget.Data.Thickness,
                    Y = Math.Min(firstLine.PointFrom.Y, firstLine.PointTo.Y) - lineGadget.Data.Thickness,
                    Z = lineGadget.Layer,
                    Width = Math.Max(Math.Abs(firstLine.PointTo.X - firstLine.PointFrom.X), lineGadget.Data.Thickness * 2),
                    Height = Math.Max(Math.Abs(firstLine.PointTo.Y - firstLine.PointFrom.Y), lineGadget.Data.Thickness * 2),
                    BorderStyle = null,
                    ForegroundColor = GetColorString(lineGadget.ViewData.ForeColor),
                    BackgroundColor = GetColorString(lineGadget.ViewData.BackColor, true),
                    FontFamily = lineGadget.ViewData.FontName,
                    FontSize = (int)lineGadget.ViewData.FontSize,
                    FontStyle = GetFontStyle(lineGadget.ViewData.Font_Style),
                    Visible = lineGadget.ViewData.Visible
                };
                // The second segment needs a distinct Id, so 100 is added to the gadget Id (gadget
                // 7 gives "107"); its Name gets the ".second" suffix.
                firstLine.Id = (lineGadget.Id + 100).ToString();
                firstLine.Name = lineGadget.Name + ".second";
                return firstLine;
            }
            else
            {
                RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Line line = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Line();
                SetupLine(line, lineGadget, new System.Drawing.Point(lineGadget.BoxData.X + lineGadget.Data.StartX, lineGadget.BoxData.Y + lineGadget.Data.StartY), new System.Drawing.Point(lineGadget.BoxData.X + lineGadget.Data.EndX, lineGadget.BoxData.Y + lineGadget.Data.EndY));
                return line;
            }
        }

        /// <summary>
        /// Sets a line's type, common properties without a border, absolute endpoints, integer
        /// thickness and kind. Kinds other than Full, Shortened and Hollow leave the control's
        /// default kind.
        /// </summary>
        void SetupLine(RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Line line, SchemaLineGadget lineGadget, System.Drawing.Point startPoint, System.Drawing.Point endPoint)
        {
            line.GadgetType = "line";
            CopyCommonProperties(lineGadget, line, props =>
            {
                props.BorderStyle = null;
                return props;
            });
            line.PointFrom = GetPoint(startPoint);
            line.PointTo = GetPoint(endPoint);
            line.Thickness = (int)lineGadget.Data.Thickness;
            switch (lineGadget.Data.Kind)
            {
                case SchemaLineGadget.LineKind.Full: line.Kind = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.LineKind.Full; break;
                case SchemaLineGadget.LineKind.Shortened: line.Kind = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.LineKind.Shortened; break;
                case SchemaLineGadget.LineKind.Hollow: line.Kind = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.LineKind.Hollow; break;
            }
        }

        public void OnVisited(SchemaLineGadget textGadget)
        {
        }

        /// <summary>
        /// Builds the reference-area control and appends it to the page canvas.
        /// </summary>
        public bool OnVisiting(SchemaMapGadget mapGadget)
        {
             m_Page.ViewBox.Graphics.AddChild(GenerateSchemaGadgetControl(mapGadget));
             return false;
        }

        /// <summary>
        /// Converts a map gadget into a clickable reference area. Button-style gadgets become a
        /// Button whose up state shows centred text, and other gadgets become a transparent Text.
        /// The click action goes to the text control (the inner state text for buttons), while the
        /// outer control is returned.
        /// </summary>
        Control GenerateSchemaGadgetControl(SchemaMapGadget mapGadget)
        {
            RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Control aplyingControl;
            RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Control resultControl = null;
            if (mapGadget.Data.Button)
            {
                aplyingControl = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Button();
                CopyCommonProperties(mapGadget, aplyingControl, props =>
                {
                    // Inside this branch Button is always true, so foreground and background both
                    // become fully transparent and the border is Inset; the visible look comes
                    // from the state text below.
                    props.ForegroundColor = GetColorString(mapGadget.ViewData.ForeColor,  mapGadget.Data.Button);
                    props.BackgroundColor = GetColorString(mapGadget.ViewData.BackColor, (mapGadget.ViewData.Transparent)||(mapGadget.Data.Button));
                    props.BorderStyle = (!mapGadget.Data.Button) ? BorderStyle.Levelbar : BorderStyle.Inset;
                    return props;
                });

            }
            else
            {
                aplyingControl = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Text();
                resultControl = aplyingControl;
                CopyCommonProperties(mapGadget, aplyingControl, props =>
                {
                    props.BackgroundColor = GetColorString(mapGadget.ViewData.BackColor, true);
                    props.BorderStyle = BorderStyle.Inset;
                    return props;
                });
            }
            aplyingControl.GadgetType = "referenceArea";
            SwitchState state = new SwitchState((int)SwitchId.Up);
            if (mapGadget.Data.Button)
            {
                (aplyingControl as RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Button).AddState(state);
                // The state text is centred and positioned relative to the button (X/Y null), with
                // part id 1 and a Levelbar border.
                state.Control = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Text((mapGadget.Data.Button ? mapGadget.Data.Text : ""), System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Center);
                CopyCommonProperties(mapGadget, state.Control, true, false, false, 1, props =>
                {
                    props.BorderStyle = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.BorderStyle.Levelbar;
                    return props;
                });
                resultControl = state.Control;
            }
            SchemaAction action = null;
            // A redirect on click is the default action; the heating-curve case replaces it, and
            // any action type not handled below still attaches the redirect without a URI.
            Redirect redirect = new Redirect("onclick");
            action = redirect;
            switch (mapGadget.Data.Typ)
            {
                case SchemaMapGadget.MapGadgetAction.Box:
                case SchemaMapGadget.MapGadgetAction.Page:
                    // An empty Station falls back to the gadget's own station name. Box targets
                    // use the schema name as stored, while Page targets strip the file extension
                    // before the lookup.
                    Guid station = m_SchemaTracker.GetStationId((mapGadget.Data.Station.Length > 0) ? mapGadget.Data.Station : mapGadget.StationName);
                    Guid id = m_SchemaTracker.GetId(station, (mapGadget.Data.Typ == SchemaMapGadget.MapGadgetAction.Box) ? mapGadget.Data.Schema : Path.GetFileNameWithoutExtension(mapGadget.Data.Schema));
                    redirect.Uri = new Uri(String.Format("schema://{0}/{1}", station, id));
                    break;
                case SchemaMapGadget.MapGadgetAction.Link:
                    try
                    {
                        // Link targets are resolved through the mapping file by comparing
                        // upper-cased keys, and fall back to the raw schema text. A target that is
                        // not a valid absolute URI throws in the Uri constructor; this is
                        // swallowed and leaves the redirect without a URI.
                        redirect.Uri = new Uri(String.Format("{0}", (m_SchemaLinksMapping != null && m_SchemaLinksMapping.Exists(v => v.Item1 == mapGadget.Data.Schema.ToUpperInvariant())) ? m_SchemaLinksMapping.Find(v => v.Item1 == mapGadget.Data.Schema.ToUpperInvariant()).Item2 : mapGadget.Data.Schema));
                        // For links the Station field is reused as the redirect's parameters.
                        redirect.Parameters = mapGadget.Data.Station;
                    }
                    catch (Exception)
                    { }
                    break;
                case SchemaMapGadget.MapGadgetAction.Alarms:
                    Guid stationAlarms = m_SchemaTracker.GetStationId((mapGadget.Data.Station.Length > 0) ? mapGadget.Data.Station : mapGadget.StationName);
                    redirect.Uri = new Uri(String.Format("alarms://{0}", stationAlarms));
                    break;
                case SchemaMapGadget.MapGadgetAction.History:
                    // History redirects resolve both station and chart through the chart tracker,
                    // with the extension stripped from the chart name.
                    Guid stationCharts = m_ChartTracker.GetStationId((mapGadget.Data.Station.Length > 0) ? mapGadget.Data.Station : mapGadget.StationName);
                    Guid chartId = m_ChartTracker.GetId(stationCharts, Path.GetFileNameWithoutExtension(mapGadget.Data.Schema));
                    redirect.Uri = new Uri(String.Format("chart://{0}/{1}", stationCharts, chartId));
                    break;
                case SchemaMapGadget.MapGadgetAction.HeatingCurve:
                    // Instead of navigating, the click shows a heating-curve control filled from
                    // the gadget's curve data.
                    RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Actions.ActionWithControl cAction = new ActionWithControl("onclick");
                    RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.HeatingCurve heatingCurve = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.HeatingCurve("eqt");
                    FillHeatingCurve(heatingCurve, mapGadget.Eqt, mapGadget);
                    cAction.Control = heatingCurve;
                    action = cAction;
                    break;
                case SchemaMapGadget.MapGadgetAction.PopupAlarms:
                    Guid stationTextViewAlarms = m_SchemaTracker.GetStationId((mapGadget.Data.Station.Length > 0) ? mapGadget.Data.Station : mapGadget.StationName);
                    redirect.Uri = new Uri(String.Format("textView://{0}", stationTextViewAlarms));
                    break;
            }

            resultControl.AddAction(action);

            return aplyingControl;
        }

        public void OnVisited(SchemaMapGadget mapGadget)
        {
        }

        /// <summary>
        /// Converts a mix gadget into a Switch driven by a script evaluator over its connected data
        /// points. Each animation becomes one state whose control is a timer-driven Switch cycling
        /// through per-frame controls. Built inline, and appended to the canvas at the end.
        /// </summary>
        public bool OnVisiting(SchemaMixGadget mixGadget)
        {
            Switch mixControl = new Switch();                                                                                                                                                                                                     mixControl.GadgetType = "mix";
            mixControl.Style = m_ButtonStyle;
            CopyCommonProperties(mixGadget, mixControl, props =>
            {
                props.BackgroundColor = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ColorHelper.SetColorComponent(props.BackgroundColor, 0, -1, -1, -1);
                return props;
            });
            ScriptEvaluator scriptEval = new ScriptEvaluator(mixGadget.Data.Script, mixGadget.Data.PropagateMouseEvents);
            mixControl.Evaluator = scriptEval;

            // Data points resolve through the station's tracker, falling back to the default
            // tracker.
            DataPointTracker localTracker = m_DpTrackers.GetDataPointTracker(mixGadget.StationId);
            if (localTracker == null)
                localTracker = m_DpTracker;

            foreach (var creator in mixGadget.Data.ConnectedDataPoints)
            {
                SchemaMixGadget.MixGadgetData.ConnectedDataPointInfo dataPointCreator = creator;
                DataPointMapping dpMapping = localTracker.GetMapping(dataPointCreator.DataPointAddress.Equip, dataPointCreator.DataPointAddress.Group, dataPointCreator.DataPointAddress.Number);

                // Unmapped data points are skipped, so the script gets no reference under their
                // alias.
                if ((dpMapping != null) && (dpMapping.NewDp != null))
                {
                    var states = new List<RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ScriptResourceReferenceState>();
                    foreach (var state in dataPointCreator.States)
                    {
                        string propertName = String.Empty;
                        // A negative PropertyId keeps the empty name; a lookup that throws also
                        // leaves the name empty.
                        if (state.PropertyId >= 0)
                        {
                            try
                            {
                                propertName = dpMapping.GetPropertyName(state.PropertyId);
                            }
                            catch
                            {
                            }
                        }
                        // States whose property lookup returned null are dropped; all others,
                        // including those with an empty name, are kept.
                        if ((state.PropertyId < 0) || (propertName != null))
                        {
                            states.Add(new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ScriptResourceReferenceState(state.Id, state.Text, propertName));
                        }
                    }
                    // Alarm cores bind the "ValidMasks" property with ";" as separator, other data
                    // points bind "Output", and data points without Output bind the whole data
                    // point. The script alias is the first character of the description, so "Pump"
                    // gives "P", and an empty description throws.
                    if ((dpMapping.NewDp.Core is AlvoTixAlarm) || (dpMapping.NewDp.Core is Rt2Alarm))
                        scriptEval.AddResourceReference(RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ResourceReference.CreateFromDpProperty(dpMapping.NewDp.GetValueProperty("ValidMasks")), dataPointCreator.DataPointDescription.Substring(0, 1), states, ";");
                    else
                        if (dpMapping.NewDp.GetValueProperty("Output") != null)
                            scriptEval.AddResourceReference(RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ResourceReference.CreateFromDpProperty(dpMapping.NewDp.GetValueProperty("Output")), dataPointCreator.DataPointDescription.Substring(0, 1), states, String.Empty);
                        else
                            scriptEval.AddResourceReference(RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ResourceReference.CreateFromDp(dpMapping.NewDp), dataPointCreator.DataPointDescription.Substring(0, 1), states, String.Empty);
                }
            }
            foreach (var animation in mixGadget.Data.Animations)
            {
                // Script result names are one-based while state ids are the animation ids, so
                // animation 0 is selected by "P1".
                scriptEval.AddMapping(new ScriptStateToStateMapping(String.Format("P{0}", animation.Id + 1), animation.Id));
                RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.SwitchState state = new SwitchState(animation.Id);
                mixControl.AddState(state);

                RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Switch animationSwitch = new Switch();
                RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.TimerEvaluator timerEval = new TimerEvaluator();
                animationSwitch.Evaluator = timerEval;
                animationSwitch.Style = m_ButtonStyle;
                ulong curTime = 0;
                // Frames get consecutive time windows from a running offset. Frame times 500, 300
                // and 200 give (start, length) pairs of 0/500, 500/300 and 800/200.
                foreach (var f in animation.Frames)
                {
                    timerEval.AddMapping(new TimeSpanToStateMapping(curTime, f.Time, f.Id));
                    curTime += f.Time;
                    RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.SwitchState frameState = new SwitchState(f.Id);
                    animationSwitch.AddState(frameState);

                    // Each frame's gadget is converted by the matching generator, so frame visuals
                    // match stand-alone gadgets; these generators may have side effects, such as
                    // right-angled lines adding their first segment to the page canvas.
                    if (f.Gadget is SchemaButtonGadget)
                        frameState.Control = this.GenerateSchemaGadgetControl(f.Gadget as SchemaButtonGadget);
                    else if (f.Gadget is SchemaExtGadget)
                        frameState.Control = this.GenerateSchemaGadgetControl(f.Gadget as SchemaExtGadget);
                    else if (f.Gadget is SchemaLineGadget)
                        frameState.Control = this.GenerateSchemaGadgetControl(f.Gadget as SchemaLineGadget);
                    else if (f.Gadget is SchemaMapGadget)
                        frameState.Control = this.GenerateSchemaGadgetControl(f.Gadget as SchemaMapGadget);
                    else if (f.Gadget is SchemaPictureGadget)
                        frameState.Control = this.GenerateSchemaGadgetControl(f.Gadget as SchemaPictureGadget);
                    else if (f.Gadget is SchemaShapeGadget)
                        frameState.Control = this.GenerateSchemaGadgetControl(f.Gadget as SchemaShapeGadget);
                    else if (f.Gadget is SchemaTextGadget)
                        frameState.Control = this.GenerateSchemaGadgetControl(f.Gadget as SchemaTextGadget);
                    else if (f.Gadget is SchemaTpgGadget)
                        frameState.Control = this.GenerateSchemaGadgetControl(f.Gadget as SchemaTpgGadget);
                    else if (f.Gadget is SchemaValueGadget)
                        frameState.Control = this.GenerateSchemaGadgetControl(f.Gadget as SchemaValueGadget);
                    else
                    {
                        // Gadget kinds without a generator show a text naming the animation, frame
                        // and gadget instead of failing.
                        frameState.Control = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Text(String.Format("animSeq: {0} frame: {1} name: {2}", animation.Id, f.Id, f.Gadget.Name));
                    }
                    if (frameState.Control != null)
                    {
                        // Frame controls lose X and Y so they are placed relative to the mix
                        // control, while size and style are kept.
                        frameState.Control.CommonProperties = ReplicateCommonProperties(frameState.Control.CommonProperties, true, false, false, false, false);
                    }
                }

                state.Control = animationSwitch;
            }

            m_Page.ViewBox.Graphics.AddChild(mixControl);
            return false;
        }

        public void OnVisited(SchemaMixGadget textGadget)
        {
        }

        /// <summary>
        /// The schema handler returns true, while each gadget handler here returns false after
        /// producing its full output itself.
        /// </summary>
        public bool OnVisiting(Schema schema)
        {
            return true;
        }

        public void OnVisited(Schema schema)
        {
        }

        public bool OnVisiting(SchemaShapeGadget shapeGadget)
        {
            m_Page.ViewBox.Graphics.AddChild(GenerateSchemaGadgetControl(shapeGadget));
            return false;
        }

        /// <summary>
        /// Converts a shape gadget into a Shape. Ellipse and Circle are mapped, with Circle
        /// becoming a rounded rectangle using the gadget's corner radius; RoundRectangle throws
        /// NotImplementedException, which aborts the conversion; any other kind becomes a plain
        /// rectangle.
        /// </summary>
        Control GenerateSchemaGadgetControl(SchemaShapeGadget shapeGadget)
        {
            Shape shape = new Shape();
            shape.GadgetType = "shape";
            CopyCommonProperties(shapeGadget, shape, props =>
            {
                // Colours are crossed over: the outline (foreground) takes the gadget's BackColor,
                // and the fill takes ForeColor with the transparency flag applied.
                props.ForegroundColor = GetColorString(shapeGadget.ViewData.BackColor, false);
                props.BackgroundColor = GetColorString(shapeGadget.ViewData.ForeColor, shapeGadget.ViewData.Transparent);
                return props;
            });
            switch (shapeGadget.Data.Kind)
            {
                case SchemaShapeGadget.ShapeType.Ellipse:
                    shape.Kind = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ShapeKind.Ellipse;
                    break;
                case SchemaShapeGadget.ShapeType.Circle:
                    shape.Kind = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ShapeKind.RoundedRectangle;
                    shape.CornerRadius = shapeGadget.Data.CornerRadius;
                    break;
                case SchemaShapeGadget.ShapeType.RoundRectangle:
                    throw new NotImplementedException("Co to je?");
                default:
                    shape.Kind = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ShapeKind.Rectangle;
                    break;
            }
            shape.BorderThickness = shapeGadget.Data.Thickness;
            shape.Rotation = shapeGadget.Data.Angle;
            return shape;
        }

        public void OnVisited(SchemaShapeGadget shapeGadget)
        {
        }

        public bool OnVisiting(SchemaTextGadget textGadget)
        {
            m_Page.ViewBox.Graphics.AddChild(GenerateSchemaGadgetControl(textGadget));
            return false;
        }

        /// <summary>
        /// Copies text, alignments and both rotations; position, colours and fonts come from the
        /// gadget through CopyCommonProperties.
        /// </summary>
        Control GenerateSchemaGadgetControl(SchemaTextGadget textGadget)
        {
            RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Text schemaText = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Text();
            schemaText.GadgetType = "text";
            CopyCommonProperties(textGadget, schemaText);
            schemaText.Value = textGadget.Data.Text;
            schemaText.HorizontalAlignment = GetHAlign(textGadget.Data.HorizontalAlignment);
            schemaText.VerticalAlignment = GetVAlign(textGadget.Data.VerticalAlignment);
            schemaText.TextRotation = textGadget.Data.TextRotation;
            schemaText.LetterRotation = textGadget.Data.LetterRotation;
            return schemaText;
        }

        public void OnVisited(SchemaTextGadget textGadget)
        {
        }

        /// <summary>
        /// Unknown horizontal values fall back to Left.
        /// </summary>
        static System.Windows.HorizontalAlignment GetHAlign(SchemaGadget.HorzAlign halign)
        {
            switch (halign)
            {
                case SchemaGadget.HorzAlign.Left:
                    return System.Windows.HorizontalAlignment.Left;
                case SchemaGadget.HorzAlign.Right:
                    return System.Windows.HorizontalAlignment.Right;
                case SchemaGadget.HorzAlign.Center:
                    return System.Windows.HorizontalAlignment.Center;
                default:
                    return System.Windows.HorizontalAlignment.Left;
            }
        }
        
        /// <summary>
        /// Unknown vertical values fall back to Top.
        /// </summary>
        static System.Windows.VerticalAlignment GetVAlign(SchemaGadget.VertAlign valign)
        {
            switch (valign)
            {
                case SchemaGadget.VertAlign.Top:
                    return System.Windows.VerticalAlignment.Top;
                case SchemaGadget.VertAlign.Bottom:
                    return System.Windows.VerticalAlignment.Bottom;
                case SchemaGadget.VertAlign.Center:
                    return System.Windows.VerticalAlignment.Center;
                default:
                    return System.Windows.VerticalAlignment.Top;
            }
        }

        public bool OnVisiting(SchemaTpgGadget tpgGadget)
        {
            m_Page.ViewBox.Graphics.AddChild(GenerateSchemaGadgetControl(tpgGadget));
            return false;
        }

        /// <summary>
        /// Converts a tpg gadget into a Button with one up state showing either centred text or a
        /// stretched picture. The click runs the first BasicTpgValueSetActionProperty found on the
        /// mapped data point.
        /// </summary>
        RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Control GenerateSchemaGadgetControl(SchemaTpgGadget tpgGadget)
        {
            RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Button button = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Button();
            button.GadgetType = "tpg";
            button.Style = m_ButtonStyle;
            RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.SwitchState state = new SwitchState((int)SwitchId.Up);
            if (tpgGadget.Data.ShowButton)
            {
                // Replaces the gadget's view data with a copy whose border is Inset, so the source
                // gadget object keeps this change for any later use.
                tpgGadget.ViewData = new SchemaGadget.GadgetViewData()
                {
                    BackColor = tpgGadget.ViewData.BackColor,
                    Border = (int)BorderStyle.Inset,
                    Font_Style = tpgGadget.ViewData.Font_Style,
                    FontName = tpgGadget.ViewData.FontName,
                    FontSize = tpgGadget.ViewData.FontSize,
                    ForeColor = tpgGadget.ViewData.ForeColor,
                    Transparent = tpgGadget.ViewData.Transparent,
                    Visible = tpgGadget.ViewData.Visible
                };
            }
            CopyCommonProperties(tpgGadget, button);
            if (tpgGadget.Data.ShowButton)
            {
                // The text gets no common properties of its own, so it has no position or size
                // set.
                RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Text text = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Text(tpgGadget.Data.Text);
                text.GadgetType = "tpg";
                text.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                text.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                state.Control = text;
            }
            else
            {
                string file = Path.GetFileName(tpgGadget.Data.ImageFile);
                file = SchemaConverter.ConvertBitmap(m_ProjectId, m_Page.Id, m_BitmapSourcePath + Path.DirectorySeparatorChar + file, m_BitmapOutputPath, System.Windows.Media.Color.FromRgb(255, 255, 255), tpgGadget.ViewData.Transparent, true, false, 0, 0, -1, -1);
                RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Picture pic = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Picture(file);
                pic.GadgetType = "tpg";
                // The picture copies the gadget's absolute position and size, not a position
                // relative to the button.
                CopyCommonProperties(tpgGadget, pic);
                pic.Stretch = true;
                
                state.Control = pic;
            }
            button.AddState(state);

            DataPointTracker localTracker = m_DpTrackers.GetDataPointTracker(tpgGadget.StationId);
            if (localTracker == null)
                localTracker = m_DpTracker;

            DataPointMapping dpMapping = localTracker.GetMapping(tpgGadget.Data.DpAddr.Equip, tpgGadget.Data.DpAddr.Group, tpgGadget.Data.DpAddr.Number);
            if ((dpMapping != null) && (dpMapping.NewDp != null) && (dpMapping.NewDp.ActionProperties != null))
            {
                // Only the first matching action property in the collection's enumeration order is
                // bound; the break skips any further ones.
                foreach (var pair in dpMapping.NewDp.ActionProperties)
                {
                    if (pair.Value is BasicTpgValueSetActionProperty)
                    {
                        ExecuteDataPointAction dpAction = new ExecuteDataPointAction("onclick", pair.Value.Name);
                        dpAction.Reference = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ResourceReference.CreateFromDp(pair.Value.ParentDataPoint);
                        button.AddAction(new StateAction((int)SwitchId.Up, dpAction));
                        break;
                    }
                }
            }
            return button;
        }

        public void OnVisited(SchemaTpgGadget tpgGadget)
        {
        }

        public bool OnVisiting(SchemaValueGadget valueGadget)
        {
            m_Page.ViewBox.Graphics.AddChild(GenerateSchemaGadgetControl(valueGadget));
            return false;
        }

        /// <summary>
        /// Converts a value gadget into up to three parts: a bar background, a value text and a
        /// grid of action buttons. These are then combined by MergeAndCreateValueGadgetControl.
        /// When none of the three is produced, a blank text referencing the whole data point is
        /// used so the gadget still occupies its box.
        /// </summary>
        RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Control GenerateSchemaGadgetControl(SchemaValueGadget valueGadget)
        {
            // Part ids are handed out with post-increment, so the bar gets part 1 and the text
            // part 2, or the text gets part 1 when there is no bar.
            int? parId = 1;
            DataPointTracker localTracker = m_DpTrackers.GetDataPointTracker(valueGadget.StationId);
            if (localTracker == null)
                localTracker = m_DpTracker;

            // The displayed property is resolved from the original address plus the shown
            // interface; a null result leaves bar and text without a reference.
            DPProperty toBeShownProperty = localTracker.GetPropertyWithOriginalAddress(valueGadget.Data.Equip, valueGadget.Data.Group, valueGadget.Data.Number, valueGadget.Data.ShownInterface);
            DataPointMapping dpMapping = localTracker.GetMapping(valueGadget.Data.Equip, valueGadget.Data.Group, valueGadget.Data.Number);

            RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.BarBackground barGadget = null;
            if (valueGadget.Data.ShowBar != SchemaValueGadget.AnalogBarKind.No)
            {
                barGadget = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.BarBackground(valueGadget.Data.MinVal, valueGadget.Data.MaxVal, GetColorString(valueGadget.Data.BarColor), AnalogBarKindToBarDirection(valueGadget.Data.ShowBar));
                CopyCommonProperties(valueGadget, barGadget, false, false, false, parId++);
                if (toBeShownProperty != null)
                {
                    barGadget.Reference = ResourceReference.CreateFromDpProperty(toBeShownProperty);
                }
            }
            RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Text textGadget = null;
            if (valueGadget.Data.ShowValue)
            {
                textGadget = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Text();
                CopyCommonProperties(valueGadget, textGadget, false, false, false, parId++);
                textGadget.HorizontalAlignment = GetHAlign(valueGadget.Data.HAlign);
                textGadget.VerticalAlignment = GetVAlign(valueGadget.Data.VAlign);
                if (toBeShownProperty != null)
                {
                    textGadget.Reference = ResourceReference.CreateFromDpProperty(toBeShownProperty);
                    // The text's initial value is the format string derived from the property, to
                    // be filled with the live value through the reference.
                    textGadget.Value = GetValueFormatString(toBeShownProperty);
                }
                else
                {
                    textGadget.Value = "undefined property";
                }
            }

            RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGrid uniformGrid = null;
            // Buttons exist only when the data point has action properties and the position is
            // Left, Right, Top or Bottom; Overlay and other values produce no button grid.
            if ((dpMapping != null)&&(dpMapping.NewDp != null) && (dpMapping.NewDp.ActionProperties != null))
            {
                if (valueGadget.Data.Buttons == SchemaValueGadget.ButtonsPosition.Left || valueGadget.Data.Buttons == SchemaValueGadget.ButtonsPosition.Right || valueGadget.Data.Buttons == SchemaValueGadget.ButtonsPosition.Top ||valueGadget.Data.Buttons == SchemaValueGadget.ButtonsPosition.Bottom)
                {
                    uniformGrid = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGrid();
                    uniformGrid.CommonProperties = new CommonProperties()
                    {
                        X = (double)valueGadget.BoxData.X,
                        Y = (double)valueGadget.BoxData.Y,
                        Z = (double)valueGadget.Layer,
                        Width = (double)valueGadget.BoxData.Width,
                        Height = (double)valueGadget.BoxData.Height,
                        BorderStyle = (BorderStyle)valueGadget.ViewData.Border,
                        ForegroundColor = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ColorHelper.BlackColor,
                        BackgroundColor = GetColorString(valueGadget.Data.ButtonColor, valueGadget.ViewData.Transparent),
                        FontFamily = valueGadget.ViewData.FontName,
                        FontSize = CheckFontSize(valueGadget.ViewData.FontName, valueGadget.ViewData.FontSize),
                        FontStyle = GetFontStyle(valueGadget.ViewData.Font_Style),
                        Visible = valueGadget.ViewData.Visible
                    };
                    // Buttons at the sides are stacked vertically, and buttons on top or bottom
                    // are laid out in a row.
                    switch (valueGadget.Data.Buttons)
                    {
                        case SchemaValueGadget.ButtonsPosition.Left:
                        case SchemaValueGadget.ButtonsPosition.Right:
                            uniformGrid.Orientation = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGridOrientation.Vertical;
                            break;
                        case SchemaValueGadget.ButtonsPosition.Top:
                        case SchemaValueGadget.ButtonsPosition.Bottom:
                            uniformGrid.Orientation = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGridOrientation.Horizontal;
                            break;
                    }
                    CreateButtons(uniformGrid, toBeShownProperty, dpMapping.NewDp.ActionProperties, valueGadget);
                }
            }
            // Reached only when ShowValue is off, ShowBar is No and no buttons were made.
            if ((textGadget == null) && (barGadget == null) && (uniformGrid == null))
            {
                textGadget = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Text();
                CopyCommonProperties(valueGadget, textGadget, false, false, false, parId++);
                textGadget.HorizontalAlignment = GetHAlign(valueGadget.Data.HAlign);
                textGadget.VerticalAlignment = GetVAlign(valueGadget.Data.VAlign);
                textGadget.Value = ""; 
                if (dpMapping != null && dpMapping.NewDp != null)
                {
                    textGadget.Reference = ResourceReference.CreateFromDp(dpMapping.NewDp);
                }
            }
            return MergeAndCreateValueGadgetControl(textGadget, barGadget, uniformGrid, valueGadget);
        }

        /// <summary>
        /// Combines the value parts into one control. When both exist, the text is nested in a
        /// transparent grid inside the bar; the gadget's full properties and Id are then copied
        /// onto that first control. Any button grid is joined with it in a grid ordered by the
        /// button position.
        /// </summary>
        RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Control MergeAndCreateValueGadgetControl(RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Text valueText, RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.BarBackground barBack, RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGrid buttons, SchemaValueGadget valueGadget)
        {
            RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Control resultGadget = null;
            RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Control firstGadget = null;
            if (valueText != null)
            {
                if (barBack != null)
                {
                    // The nested text and container lose position, size and border and get a
                    // transparent background, so only the bar draws the box.
                    valueText.CommonProperties = ReplicateCommonProperties(valueText.CommonProperties, true, true, true, true, false);
                    RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGrid internalContainer = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGrid();
                    internalContainer.CommonProperties = ReplicateCommonProperties(barBack.CommonProperties, true, true, true, true, false);
                    barBack.AddChild(internalContainer);
                    internalContainer.AddChild(valueText);
                    firstGadget = barBack;
                }
                else
                {
                    firstGadget = valueText;
                }
            }
            else
            {
                if (barBack != null)
                {
                    firstGadget = barBack;
                }
            }
            if (firstGadget != null)
            {
                // This replaces the first control's properties and its part-suffixed Id and Name
                // with the gadget's own, so the outermost control carries the gadget Id.
                CopyCommonProperties(valueGadget, firstGadget);
                resultGadget = firstGadget;
            }
            if (buttons != null)
            {
                // The button grid becomes relative and sizeless so it can share the joined grid's
                // box.
                buttons.CommonProperties = ReplicateCommonProperties(buttons.CommonProperties, true, true, true, false, false);
                // When there is no text and the first control is a Container, it is left out, and
                // only the buttons go into the joined grid.
                if ((firstGadget != null)&&(valueText == null) && (firstGadget is RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Container))
                {
                    firstGadget = null;
                }
                switch (valueGadget.Data.Buttons)
                {
                    case SchemaValueGadget.ButtonsPosition.Left:
                    case SchemaValueGadget.ButtonsPosition.Top:
                        // Left and Top put the buttons first; Left lays the two parts side by
                        // side, and Top stacks them.
                        RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGrid joinedLeftGadget = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGrid();
                        CopyCommonProperties(valueGadget, joinedLeftGadget);
                        joinedLeftGadget.Orientation = (valueGadget.Data.Buttons == SchemaValueGadget.ButtonsPosition.Left) ? RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGridOrientation.Horizontal : RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGridOrientation.Vertical;
                        joinedLeftGadget.AddChild(buttons);
                        if (firstGadget != null)
                        {
                            firstGadget.CommonProperties = ReplicateCommonProperties(firstGadget.CommonProperties, true, true, true, false, false);
                            joinedLeftGadget.AddChild(firstGadget);
                        }
                        resultGadget = joinedLeftGadget;
                        break;
                    case SchemaValueGadget.ButtonsPosition.Right:
                    case SchemaValueGadget.ButtonsPosition.Bottom:
                        // Right and Bottom put the buttons after the value parts, with the same
                        // orientation rule as Left and Top.
                        RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGrid joinedRightGadget = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGrid();
                        CopyCommonProperties(valueGadget, joinedRightGadget);
                        joinedRightGadget.Orientation = (valueGadget.Data.Buttons == SchemaValueGadget.ButtonsPosition.Right) ? RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGridOrientation.Horizontal : RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGridOrientation.Vertical;
                        if (firstGadget != null)
                        {
                            firstGadget.CommonProperties = ReplicateCommonProperties(firstGadget.CommonProperties, true, true, true, false, false);
                            joinedRightGadget.AddChild(firstGadget);
                        }
                        joinedRightGadget.AddChild(buttons);
                        resultGadget = joinedRightGadget;
                        break;
                    case SchemaValueGadget.ButtonsPosition.Overlay:
                        {
                            resultGadget = firstGadget;
                            break;
                        }
                }
            }
            return resultGadget;
        }
        
        /// <summary>
        /// Creates one click action per action property, bound to the owning data point, and passes
        /// it with the grid, button style and gadget to ButtonFactory.GenerateCode.
        /// </summary>
        void CreateButtons(RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGrid buttons, DPProperty valueProperty, DPPropertyCollection<DPActionProperty> actionProperties, SchemaGadget rcGadget)
        {
            foreach (var ap in actionProperties.Values)
            {
                ExecuteDataPointAction action = new ExecuteDataPointAction("onclick", ap.Name);
                action.Reference = ResourceReference.CreateFromDp(ap.ParentDataPoint);
                ButtonFactory.GenerateCode(ap, buttons, action, m_ButtonStyle, rcGadget);
            }
        }

        public void OnVisited(SchemaValueGadget valueGadget)
        {
        }

        /// <summary>
        /// Translates the bar kind into a fill direction with left and right swapped: Left becomes
        /// Right and Right becomes Left. Up and Down are kept, and No and any other value give
        /// Right.
        /// </summary>
        static RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.BarBackgroundDirection AnalogBarKindToBarDirection(SchemaValueGadget.AnalogBarKind barKind)
        {
            switch (barKind)
            {
                default:
                case SchemaValueGadget.AnalogBarKind.No:
                case SchemaValueGadget.AnalogBarKind.Left:
                    return RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.BarBackgroundDirection.Right;
                case SchemaValueGadget.AnalogBarKind.Up:
                    return RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.BarBackgroundDirection.Up;
                case SchemaValueGadget.AnalogBarKind.Down:
                    return RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.BarBackgroundDirection.Down;
                case SchemaValueGadget.AnalogBarKind.Right:
                    return RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.BarBackgroundDirection.Left;
            }
        }

        /// <summary>
        /// Builds a value gadget as one grid that holds all parts. Buttons are placed before or
        /// after the merged bar and text depending on position, and Overlay leaves out the buttons.
        /// Unlike the merged variant, the bar and text here get no common properties or part ids of
        /// their own.
        /// </summary>
        RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Control GenerateSchemaGadgetControl_Old(SchemaValueGadget valueGadget)
        {
            RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGrid grid = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGrid();
            grid.GadgetType = "valueIndicator";
            CopyCommonProperties(valueGadget, grid);
            RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Container physicalValueContainer = grid;
            
            DataPointTracker localTracker = m_DpTrackers.GetDataPointTracker(valueGadget.StationId);
            if (localTracker == null)
                localTracker = m_DpTracker;

            DPProperty toBeShownProperty = localTracker.GetPropertyWithOriginalAddress(valueGadget.Data.Equip, valueGadget.Data.Group, valueGadget.Data.Number, valueGadget.Data.ShownInterface);
            DataPointMapping dpMapping = localTracker.GetMapping(valueGadget.Data.Equip, valueGadget.Data.Group, valueGadget.Data.Number);

            RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.BarBackground barBack = null;
            if (valueGadget.Data.ShowBar != SchemaValueGadget.AnalogBarKind.No)
            {
                barBack = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.BarBackground(valueGadget.Data.MinVal, valueGadget.Data.MaxVal, GetColorString(valueGadget.Data.BarColor), AnalogBarKindToBarDirection(valueGadget.Data.ShowBar));
                if (toBeShownProperty != null)
                {
                    barBack.Reference = ResourceReference.CreateFromDpProperty(toBeShownProperty);
                }
            }
            RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Text valueText = null;
            if (valueGadget.Data.ShowValue)
            {
                valueText = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Text();
                valueText.HorizontalAlignment = GetHAlign(valueGadget.Data.HAlign);
                valueText.VerticalAlignment = GetVAlign(valueGadget.Data.VAlign);
                
                if (toBeShownProperty != null)
                {
                    valueText.Reference = ResourceReference.CreateFromDpProperty(toBeShownProperty);
                    valueText.Value = GetValueFormatString(toBeShownProperty);
                }
                else
                {
                    valueText.Value = "undefined property";
                }
            }

            RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGrid uniformGrid = null;
            if ((dpMapping != null) && (dpMapping.NewDp != null) && (dpMapping.NewDp.ActionProperties != null))
            {
                if (valueGadget.Data.Buttons == SchemaValueGadget.ButtonsPosition.Left || valueGadget.Data.Buttons == SchemaValueGadget.ButtonsPosition.Right || valueGadget.Data.Buttons == SchemaValueGadget.ButtonsPosition.Top ||valueGadget.Data.Buttons == SchemaValueGadget.ButtonsPosition.Bottom)
                {
                    uniformGrid = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGrid();
                    uniformGrid.CommonProperties = new CommonProperties()
                    {
                        X = (double)valueGadget.BoxData.X,
                        Y = (double)valueGadget.BoxData.Y,
                        Z = (double)valueGadget.Layer,
                        Width = (double)valueGadget.BoxData.Width,
                        Height = (double)valueGadget.BoxData.Height,
                        BorderStyle = (BorderStyle)valueGadget.ViewData.Border,
                        ForegroundColor = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ColorHelper.BlackColor,
                        BackgroundColor = GetColorString(valueGadget.Data.ButtonColor, valueGadget.ViewData.Transparent),
                        FontFamily = valueGadget.ViewData.FontName,
                        FontSize = CheckFontSize(valueGadget.ViewData.FontName, valueGadget.ViewData.FontSize),
                        FontStyle = GetFontStyle(valueGadget.ViewData.Font_Style),
                        Visible = valueGadget.ViewData.Visible
                    };
                    switch (valueGadget.Data.Buttons)
                    {
                        case SchemaValueGadget.ButtonsPosition.Left:
                        case SchemaValueGadget.ButtonsPosition.Right:
                            uniformGrid.Orientation = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGridOrientation.Vertical;
                            break;
                        case SchemaValueGadget.ButtonsPosition.Top:
                        case SchemaValueGadget.ButtonsPosition.Bottom:
                            uniformGrid.Orientation = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.UniformGridOrientation.Horizontal;
                            break;
                    }
                    CreateButtons(uniformGrid, toBeShownProperty, dpMapping.NewDp.ActionProperties, valueGadget);
                }
            }
            switch (valueGadget.Data.Buttons)
            {
                case SchemaValueGadget.ButtonsPosition.Left:
                case SchemaValueGadget.ButtonsPosition.Top:
                    if (uniformGrid != null)
                        physicalValueContainer.AddChild(uniformGrid);
                    MergeBarAndValue(valueText, barBack, physicalValueContainer);
                    break;
                case SchemaValueGadget.ButtonsPosition.Right:
                case SchemaValueGadget.ButtonsPosition.Bottom:
                    MergeBarAndValue(valueText, barBack, physicalValueContainer);
                    if (uniformGrid != null)
                        physicalValueContainer.AddChild(uniformGrid);
                    break;
                case SchemaValueGadget.ButtonsPosition.Overlay:
                    {
                        MergeBarAndValue(valueText, barBack, physicalValueContainer);
                        break;
                    }
            }
            return grid;
        }

        /// <summary>
        /// Places the text inside the bar when both exist, otherwise whichever one exists, into the
        /// given container; with neither, nothing is added.
        /// </summary>
        void MergeBarAndValue(RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Text valueText, RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.BarBackground barBack, RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Container actualGadgetContainer)
        {
            if (valueText != null)
            {
                if (barBack != null)
                {
                    barBack.AddChild(valueText);
                    actualGadgetContainer.AddChild(barBack);
                }
                else
                {
                    actualGadgetContainer.AddChild(valueText);
                }
            }
            else
            {
                if (barBack != null)
                {
                    actualGadgetContainer.AddChild(barBack);
                }
            }
        }

        public bool OnVisiting(SchemaPictureGadget pictureGadget)
        {
            m_Page.ViewBox.Graphics.AddChild(GenerateSchemaGadgetControl(pictureGadget));
            return false;
        }

        /// <summary>
        /// Converts a picture gadget into a Picture with the converted bitmap, a transparent
        /// control background, stretch, mirror and rotation. The background's transparency is
        /// forced, while the image's own transparency depends on the gadget's transparent colour
        /// settings.
        /// </summary>
        RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Control GenerateSchemaGadgetControl(SchemaPictureGadget pictureGadget)
        {
            RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Picture pic = new RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.Picture();
            pic.GadgetType = "picture";
            CopyCommonProperties(pictureGadget, pic, props =>
            {
                props.BackgroundColor = GetColorString(pictureGadget.ViewData.BackColor, true);
                return props;
            });
            string fileName = Path.GetFileName(pictureGadget.Data.ImageFile);
            // This ".png" name is replaced below by the name returned from ConvertBitmap.
            pic.FileName = String.Format("{0}.png", Path.GetFileNameWithoutExtension(fileName));
            pic.Stretch = pictureGadget.Data.Stretch;
            pic.Mirror = pictureGadget.Data.Mirror;
            // Rotate counts quarter turns, so 1 becomes 90 and 3 becomes 270 degrees.
            pic.Rotate = pictureGadget.Data.Rotate * 90;
            pic.TransparentColor = GetColorString(pictureGadget.Data.TransparentColor);
            // The transparent colour goes in as RGB only, and UseTransparentColor is passed
            // negated; the returned name is what the picture references.
            pic.FileName = SchemaConverter.ConvertBitmap(m_ProjectId, m_Page.Id, m_BitmapSourcePath + Path.DirectorySeparatorChar + fileName, m_BitmapOutputPath, System.Windows.Media.Color.FromRgb(pictureGadget.Data.TransparentColor.R, pictureGadget.Data.TransparentColor.G, pictureGadget.Data.TransparentColor.B), pictureGadget.ViewData.Transparent, !pictureGadget.Data.UseTransparentColor, false, 0, 0, -1, -1);
            return pic;
        }

        public void OnVisited(SchemaPictureGadget pictureGadget)
        {
        }
    }
}
