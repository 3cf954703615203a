/*
 * Describes the analog-setter text gadget: its category, display name, icon, gadget type, a shared
 * empty instance and the rule for which link targets are allowed. It accepts the same targets as
 * the analog indicator: null, or a boolean, real or integer variable. Unlike that indicator, it
 * does not override CanHostChildren.
 */
using System;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.Core;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor {
    public class AnalogSetterGadgetDefinition : LinkedGadgetBaseDefinition, ITargetValidatedGadgetDefinition {
        private static readonly Uri iconUri = new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/hmitext_analogsetter.png");

        public AnalogSetterGadgetDefinition()
            : base() {

        }

        public override string Category {
            get { return HmiTextGadgetCategoryNames.MainCategory; }
        }

        public const string AnologSetterGadgetName = "Analog Setter";

        public override string Name {
            get { return AnologSetterGadgetName; }
        }

        public override Uri Icon {
            get { return iconUri; }
        }

        public override Type Type {
            get { return typeof(AnalogSetterGadget); }
        }

        /// <summary>
        /// Lazily created once and shared; the text gadget manager initialises it before first use.
        /// </summary>
        private static readonly Lazy<IHmiTextGadget> m_Empty = new Lazy<IHmiTextGadget>(() => {
            IHmiTextGadget o = new AnalogSetterGadget();
            HmiTextGadgetManager.Current.InitHmiTextGadget(o);
            return o;
        });

        public override IHmiTextGadget EmptyInstance {
            get { return m_Empty.Value; }
        }

        public bool IsValidForTarget(object target) {
            if (target == null) {
                return true;
            }
            var variableType = target.GetVariableType();
            return variableType.IsBoolVariableType() || variableType.IsRealVariableType() || variableType.IsIntegerVariableType();
        }

        /// <summary>
        /// Ignores the gadget array and defers to the single-argument check.
        /// </summary>
        public bool IsValidForTarget(object target, IHmiGadget[] gadgets) {
            return IsValidForTarget(target);
        }
    }
}
