/*
 * Describes the analog-indicator text gadget to the HMI editor: its category, name, icon, gadget
 * type and a lazily built shared empty instance. It also marks the gadget as able to host
 * children. Linking is allowed only to a null target or to a target whose variable type is
 * boolean, real or integer.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.Core;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor {
    public class AnalogIndicatorGadgetDefinition : LinkedGadgetBaseDefinition, ITargetValidatedGadgetDefinition {
        private static readonly Uri iconUri = new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/hmitext_analogindicator.png");

        public AnalogIndicatorGadgetDefinition()
            : base() {

        }

        public override string Category {
            get { return HmiTextGadgetCategoryNames.MainCategory; }
        }

        public const string AnalogIndicatorGadgetName = "Analog Indicator";

        public override string Name {
            get { return AnalogIndicatorGadgetName; }
        }

        public override Uri Icon {
            get { return iconUri; }
        }

        public override Type Type {
            get { return typeof(AnalogIndicatorGadget); }
        }

        /// <summary>
        /// Overridden to true, so this gadget may contain child gadgets.
        /// </summary>
        public override bool CanHostChildren {
            get {
                return true;
            }
        }

        /// <summary>
        /// Created and initialised through the text gadget manager on first read, then reused by
        /// every instance of this definition.
        /// </summary>
        private static readonly Lazy<IHmiTextGadget> m_Empty = new Lazy<IHmiTextGadget>(() => {
            IHmiTextGadget o = new AnalogIndicatorGadget();
            HmiTextGadgetManager.Current.InitHmiTextGadget(o);
            return o;
        });

        public override IHmiTextGadget EmptyInstance {
            get { return m_Empty.Value; }
        }

        /// <summary>
        /// The three type checks are ORed, so a boolean variable passes on the first test. A null
        /// target returns true before GetVariableType is ever called.
        /// </summary>
        public bool IsValidForTarget(object target) {
            if (target == null) {
                return true;
            }
            var variableType = target.GetVariableType();
            return variableType.IsBoolVariableType() || variableType.IsRealVariableType() || variableType.IsIntegerVariableType();
        }

        public bool IsValidForTarget(object target, IHmiGadget[] gadgets) {
            return IsValidForTarget(target);
        }
    }
}
