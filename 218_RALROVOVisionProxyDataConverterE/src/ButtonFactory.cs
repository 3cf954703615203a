/*
 * Turns a data point's action property into clickable controls on a schema. A static table maps
 * each supported action-property type to a generator, and GenerateCode looks up the property's
 * runtime type and calls that generator. A generator either builds a switch-like control with
 * states 0, 1 and -1, or adds one Text control that carries the action directly. In the stateful
 * cases an evaluator can read a value property of the parent data point, so the shown state
 * follows live data. Every Text control comes from CreateTextButton, which copies the gadget's
 * common properties and then overrides border, colours and font according to the requested pressed
 * state.
 */
using System;
using System.Collections.Generic;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Data.CommunicationDPProperties.ActionProperties;
using RALROVO.SCADA.Data.LegacyDPProperties.ActionProperties;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Actions;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Vision.Proxy.Shared.VisionDataModel.RtIProperties;
using RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema;

namespace RALROVO.Vision.Proxy.DataConverter.Engine
{
    using Controls = RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls;

    static class ButtonFactory
    {
        /// <summary>
        /// Keyed by exact runtime type: lookup uses GetType(), so a subclass of a listed property
        /// type finds no entry and GenerateCode throws for it.
        /// </summary>
        private static Dictionary<Type, ButtonGeneratorDelegate> m_MappingTable;

        /// <summary>
        /// Runs once, before the first use of the class; Dictionary.Add throws on a duplicate key,
        /// so each property type can be registered only once.
        /// </summary>
        static ButtonFactory()
        {
            m_MappingTable = new Dictionary<Type, ButtonGeneratorDelegate>();
            m_MappingTable.Add(typeof(IncDecActionProperty), IncDecGenerator);
            m_MappingTable.Add(typeof(AnalogValueInitActionProperty), AnalogValueInitGenerator);
            m_MappingTable.Add(typeof(MaskValueActionProperty), MaskGenerator);
            m_MappingTable.Add(typeof(LegacyUserScriptActionProperty), UserScriptGenerator);
            m_MappingTable.Add(typeof(TPGValueSetActionProperty), TPGSetGenerator);
            m_MappingTable.Add(typeof(BasicTpgValueSetActionProperty), BasicTPGSetGenerator);
            m_MappingTable.Add(typeof(DateTimeValueInitActionProperty), DateTimeValueInitGenerator);
            m_MappingTable.Add(typeof(Int64ValueInitActionProperty), Int64ValueInitGenerator);
            m_MappingTable.Add(typeof(StringValueInitActionProperty), StringValueInitGenerator);
            m_MappingTable.Add(typeof(TimeSpanValueInitActionProperty), TimeSpanValueInitGenerator);
        }

        /// <summary>
        /// Always builds a Controls.Button with no evaluator, so nothing here drives it between its
        /// three states.
        /// </summary>
        private static void IncDecGenerator(DPActionProperty ap, Container buttonContainer, SchemaAction schemaAction, ButtonStyle style, SchemaGadget rcGadget)
        {
            var prop = (IncDecActionProperty)ap;

            var switchBtn = new Controls.Button();
            SchemaConverterVisitor.CopyCommonProperties(rcGadget, switchBtn);
            buttonContainer.AddChild(switchBtn);
            switchBtn.Style = style;

            // State 0 shows the released look (down = false), state 1 the pressed look (true) and
            // state -1 the unknown look (null); the postfix keeps the three children's Name and Id
            // distinct.
            var switchState = new SwitchState(0);
            switchBtn.AddState(switchState);
            switchState.Control = CreateTextButton(prop.Name, rcGadget, false, "0");

            // The action is tied to state 0 only; with a null schemaAction the button still gets
            // its states but no action.
            if (schemaAction != null) switchBtn.AddAction(new StateAction(0, schemaAction));

            switchState = new SwitchState(1);
            switchBtn.AddState(switchState);
            switchState.Control = CreateTextButton(prop.Name, rcGadget, true, "1");

            switchState = new SwitchState(-1);
            switchBtn.AddState(switchState);
            switchState.Control = CreateTextButton(prop.Name, rcGadget, null, "-1");
        }

        private static void AnalogValueInitGenerator(DPActionProperty ap, Container buttonContainer, SchemaAction schemaAction, ButtonStyle style, SchemaGadget rcGadget)
        {
            var prop = (AnalogValueInitActionProperty)ap;

            Switch switchBtn;

            // Controls.Button is assigned to a Switch variable here, so it derives from Switch;
            // the interactive case gets a Button, the fixed-value case a plain Switch with an
            // evaluator.
            if (prop.InteractiveValueInput)
            {
                switchBtn = new Controls.Button();
            }
            else
            {
                switchBtn = new Switch();
            }

            SchemaConverterVisitor.CopyCommonProperties(rcGadget, switchBtn);
            buttonContainer.AddChild(switchBtn);
            switchBtn.Style = style;

            var switchState = new SwitchState(0);
            switchBtn.AddState(switchState);

            if (!prop.InteractiveValueInput)
            {
                var eval = new DoubleValueEvaluator();
                switchBtn.Evaluator = eval;

                // The value to indicate is looked up by TargetPropertyName among the parent data
                // point's value properties; a null result is turned into an ArgumentException
                // before any reference is built.
                var toBeIndicated = prop.ParentDataPoint.ValueProperties[prop.TargetPropertyName];
                if (toBeIndicated == null) throw new ArgumentException("No property for indication");
                var targetResource = Controls.ResourceReference.CreateFromDpProperty(toBeIndicated);
                eval.Reference = targetResource;
                // Adds an EqualTo comparison against NonInteractiveValue, with 0.001 as the third
                // argument, that selects state 1, the pressed look.
                eval.AddMapping(new DoubleToStateMapping(ComparisonOperation.EqualTo, prop.NonInteractiveValue, 0.001, 1));
            }

            // In the interactive case this point is reached with no evaluator attached, as in
            // IncDecGenerator.
            switchState.Control = CreateTextButton(prop.Name, rcGadget, false, "0");

            if (schemaAction != null)
                switchBtn.AddAction(new StateAction(0, schemaAction));

            switchState = new SwitchState(1);
            switchBtn.AddState(switchState);
            switchState.Control = CreateTextButton(prop.Name, rcGadget, true, "1");

            switchState = new SwitchState(-1);
            switchBtn.AddState(switchState);
            switchState.Control = CreateTextButton(prop.Name, rcGadget, null, "-1");
        }

        /// <summary>
        /// Always a plain Switch whose MaskEvaluator reads the property named by
        /// ToBeModifiedPropertyName, throwing ArgumentException when that property is missing.
        /// </summary>
        private static void MaskGenerator(DPActionProperty ap, Container buttonContainer, SchemaAction schemaAction, ButtonStyle style, SchemaGadget rcGadget)
        {
            var prop = (MaskValueActionProperty)ap;

            var switchBtn = new Switch();
            SchemaConverterVisitor.CopyCommonProperties(rcGadget, switchBtn);
            buttonContainer.AddChild(switchBtn);
            switchBtn.Style = style;

            var switchState = new SwitchState(0);
            switchBtn.AddState(switchState);

            var eval = new MaskEvaluator();
            switchBtn.Evaluator = eval;
            var toBeIndicated = prop.ParentDataPoint.ValueProperties[prop.ToBeModifiedPropertyName];
            if (toBeIndicated == null) throw new ArgumentException("No property for indication");
            var targetResource = Controls.ResourceReference.CreateFromDpProperty(toBeIndicated);
            eval.Reference = targetResource;

            switchState.Control = CreateTextButton(prop.Name, rcGadget, false, "0");
            if (schemaAction != null)
                switchBtn.AddAction(new StateAction(0, schemaAction));

            switchState = new SwitchState(1);
            switchBtn.AddState(switchState);
            switchState.Control = CreateTextButton(prop.Name, rcGadget, true, "1");

            switchState = new SwitchState(-1);
            switchBtn.AddState(switchState);
            switchState.Control = CreateTextButton(prop.Name, rcGadget, null, "-1");

            // The mask mapping is added only after all three states exist; it maps the property's
            // AndMask and NopMask pair to state 1.
            eval.AddMapping(new MaskToStateMapping(prop.MaskValue.AndMask, prop.MaskValue.NopMask, 1));
        }

        /// <summary>
        /// Produces a single Text control with no states, so the action is added to it directly
        /// rather than wrapped in a StateAction; style is not used.
        /// </summary>
        private static void UserScriptGenerator(DPActionProperty ap, Container buttonContainer, SchemaAction schemaAction, ButtonStyle style, SchemaGadget rcGadget)
        {
            var prop = (LegacyUserScriptActionProperty)ap;

            var switchBtn = CreateTextButton(prop.Name, rcGadget, false, "0");

            if (schemaAction != null) 
                switchBtn.AddAction(schemaAction);

            buttonContainer.AddChild(switchBtn);
        }

        private static void TPGSetGenerator(DPActionProperty ap, Container buttonContainer, SchemaAction schemaAction, ButtonStyle style, SchemaGadget rcGadget)
        {
            var prop = (TPGValueSetActionProperty)ap;

            var switchBtn = CreateTextButton(prop.Name, rcGadget, false, "0");
            if (schemaAction != null)
                switchBtn.AddAction(schemaAction);

            buttonContainer.AddChild(switchBtn);
        }

        /// <summary>
        /// Uses the overload without a postfix, so this control's Name and Id get no "[0]" suffix,
        /// unlike the other single-control generators.
        /// </summary>
        private static void BasicTPGSetGenerator(DPActionProperty ap, Container buttonContainer, SchemaAction schemaAction, ButtonStyle style, SchemaGadget rcGadget)
        {
            var prop = (BasicTpgValueSetActionProperty)ap;

            var switchBtn = CreateTextButton(prop.Name, rcGadget, false);
            if (schemaAction != null)
                switchBtn.AddAction(schemaAction);

            buttonContainer.AddChild(switchBtn);
        }

        private static void DateTimeValueInitGenerator(DPActionProperty ap, Container buttonContainer, SchemaAction schemaAction, ButtonStyle style, SchemaGadget rcGadget)
        {
            var prop = (DateTimeValueInitActionProperty)ap;

            var switchBtn = CreateTextButton(prop.Name, rcGadget, false, "0");
            if (schemaAction != null)
                switchBtn.AddAction(schemaAction);

            buttonContainer.AddChild(switchBtn);
        }

        private static void StringValueInitGenerator(DPActionProperty ap, Container buttonContainer, SchemaAction schemaAction, ButtonStyle style, SchemaGadget rcGadget)
        {
            var prop = (StringValueInitActionProperty)ap;

            // A fixed value gets a Switch with a TextEvaluator that shows state 1 when the target
            // property's text matches NonInteractiveValue; interactive input gets a single Text
            // control.
            if (!prop.InteractiveValueInput)
            {
                var switchBtn = new Switch();
                SchemaConverterVisitor.CopyCommonProperties(rcGadget, switchBtn);
                buttonContainer.AddChild(switchBtn);
                switchBtn.Style = style;

                var switchState = new SwitchState(0);
                switchBtn.AddState(switchState);

                var eval = new TextEvaluator();
                switchBtn.Evaluator = eval;

                var toBeIndicated = prop.ParentDataPoint.ValueProperties[prop.TargetPropertyName];
                if (toBeIndicated == null) throw new ArgumentException("No property for indication");
                var targetResource = Controls.ResourceReference.CreateFromDpProperty(toBeIndicated);
                eval.Reference = targetResource;

                switchState.Control = CreateTextButton(prop.Name, rcGadget, false, "0");
                if (schemaAction != null)
                    switchBtn.AddAction(new StateAction(0, schemaAction));

                switchState = new SwitchState(1);
                switchBtn.AddState(switchState);
                switchState.Control = CreateTextButton(prop.Name, rcGadget, true, "1");

                switchState = new SwitchState(-1);
                switchBtn.AddState(switchState);
                switchState.Control = CreateTextButton(prop.Name, rcGadget, null, "-1");

                eval.AddMapping(new TextToStateMapping(prop.NonInteractiveValue, 1));
            }
            else
            {
                var switchBtn = CreateTextButton(prop.Name, rcGadget, false, "0");
                // This branch adds schemaAction without the null check the other branches use.
                switchBtn.AddAction(schemaAction);
                buttonContainer.AddChild(switchBtn);
            }
        }

        /// <summary>
        /// Single Text control; schemaAction is added without a null check, as in
        /// Int64ValueInitGenerator.
        /// </summary>
        private static void TimeSpanValueInitGenerator(DPActionProperty ap, Container buttonContainer, SchemaAction schemaAction, ButtonStyle style, SchemaGadget rcGadget)
        {
            var prop = (TimeSpanValueInitActionProperty)ap;

            var switchBtn = CreateTextButton(prop.Name, rcGadget, false, "0");
            switchBtn.AddAction(schemaAction);
            buttonContainer.AddChild(switchBtn);
        }

        private static void Int64ValueInitGenerator(DPActionProperty ap, Container buttonContainer, SchemaAction schemaAction, ButtonStyle style, SchemaGadget rcGadget)
        {
            var prop = (Int64ValueInitActionProperty)ap;

            var switchBtn = CreateTextButton(prop.Name, rcGadget, false, "0");
            switchBtn.AddAction(schemaAction);
            buttonContainer.AddChild(switchBtn);
        }

        /// <summary>
        /// Entry point: dispatches on the runtime type of actionProperty; a null actionProperty
        /// fails at GetType() with a NullReferenceException.
        /// </summary>
        public static void GenerateCode(DPActionProperty actionProperty, Container buttonContainer, SchemaAction schemaAction, ButtonStyle style, SchemaGadget rcGadget)
        {
            ButtonGeneratorDelegate generator;

            // On a miss TryGetValue leaves generator null, which falls through to the exception
            // naming the unmapped type.
            m_MappingTable.TryGetValue(actionProperty.GetType(), out generator);
            if (generator != null)
            {
                generator(actionProperty, buttonContainer, schemaAction, style, rcGadget);
                return;
            }

            throw new ArgumentException("Node generator for " + actionProperty.GetType().FullName);
        }

        /// <summary>
        /// Passes string.Empty as the postfix, which the length check below treats as no suffix.
        /// </summary>
        private static Controls.Text CreateTextButton(string text, SchemaGadget sourceGadget, bool? down)
        {
            return CreateTextButton(text, sourceGadget, down, string.Empty);
        }

        /// <summary>
        /// down is three-valued: true means pressed, false means released, null means unknown
        /// state.
        /// </summary>
        private static Controls.Text CreateTextButton(string text, SchemaGadget sourceGadget, bool? down, string postfix)
        {
            var btn = new Controls.Text(text, System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Center);
            // The lambda receives the properties copied from the gadget and returns them after
            // overriding border, colours and font.
            SchemaConverterVisitor.CopyCommonProperties(sourceGadget, btn, true, true, true, null,
                props =>
                {
                    // Traced: true gives Sunken border, pressed text and back colours and bold;
                    // false gives no border, black text and the gadget's own colour; null gives
                    // Sunken border, white text and the unknown back colour.
                    props.BorderStyle = down.HasValue ? down.Value ? BorderStyle.Sunken : BorderStyle.None : BorderStyle.Sunken;
                    props.ForegroundColor = down.HasValue ? down.Value ? ColorHelper.ButtonPressedTextColor : ColorHelper.BlackColor : ColorHelper.WhiteColor;

                    // For the released look the background comes from Data.ButtonColor when the
                    // gadget is a SchemaValueGadget, otherwise from ViewData.BackColor; the
                    // Transparent flag is always read from ViewData.
                    var buttonSourceGadget = sourceGadget as RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema.SchemaValueGadget;
                    props.BackgroundColor = down.HasValue
                        ? down.Value ? ColorHelper.ButtonPressedBackColor : SchemaConverterVisitor.GetColorString(buttonSourceGadget != null ? buttonSourceGadget.Data.ButtonColor : sourceGadget.ViewData.BackColor, sourceGadget.ViewData.Transparent)
                        : ColorHelper.ButtonUnknownBackColor;

                    // |= adds bold while keeping any other font style flags copied from the
                    // gadget.
                    if (down.HasValue && down.Value)
                        props.FontStyle |= FontStyle.Bold;

                    return props;
                });

            // A null or empty postfix leaves Name and Id unchanged; otherwise, for example, Name
            // "Start" with postfix "1" becomes "Start[1]".
            if (postfix != null && postfix.Length > 0)
            {
                btn.Name += string.Format("[{0}]", postfix);
                btn.Id += string.Format("[{0}]", postfix);
            }

            return btn;
        }
    }
}
