/*
 * Describes the digital-indicator text gadget to the HMI editor: its category, name, icon, gadget
 * type, a shared empty instance and its ability to host children. Valid link targets are null or a
 * variable whose type is boolean, integer or enumerated. Unlike the analog indicator, real types
 * are not accepted.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.Core;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor {
    public class DigitalIndicatorGadgetDefinition : LinkedGadgetBaseDefinition, ITargetValidatedGadgetDefinition {
        private static readonly Uri iconUri = new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/hmitext_digitalindicator.png");

        public DigitalIndicatorGadgetDefinition()
            : base() {

        }

        public override string Category {
            get { return HmiTextGadgetCategoryNames.MainCategory; }
        }

        public const string DigitalIndicatorGadgetName = "Digital Indicator";

        public override string Name {
            get { return DigitalIndicatorGadgetName; }
        }

        public override Uri Icon {
            get { return iconUri; }
        }

        public override Type Type {
            get { return typeof(DigitalIndicatorGadget); }
        }

        /// <summary>
        /// Set to true, so child gadgets may be placed inside this indicator.
        /// </summary>
        public override bool CanHostChildren {
            get {
                return true;
            }
        }

        private static readonly Lazy<IHmiTextGadget> m_Empty = new Lazy<IHmiTextGadget>(() => {
            IHmiTextGadget o = new DigitalIndicatorGadget();
            HmiTextGadgetManager.Current.InitHmiTextGadget(o);
            return o;
        });

        public override IHmiTextGadget EmptyInstance {
            get { return m_Empty.Value; }
        }

        /// <summary>
        /// The checks run in order and are ORed. An enumerated variable fails the boolean and
        /// integer tests and passes the third, while a real variable fails all three and yields
        /// false.
        /// </summary>
        public bool IsValidForTarget(object target) {
            if (target == null) {
                return true;
            }
            var variableType = target.GetVariableType();
            return variableType.IsBoolVariableType() || variableType.IsIntegerVariableType() || variableType.IsEnumeratedType();
        }

        public bool IsValidForTarget(object target, IHmiGadget[] gadgets) {
            return IsValidForTarget(target);
        }
    }
}
