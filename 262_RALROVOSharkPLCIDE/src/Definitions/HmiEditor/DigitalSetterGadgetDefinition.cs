/*
 * Describes the digital-setter text gadget: its category, name, icon, gadget type, a shared empty
 * instance and its link-target rule. The rule matches the digital indicator's, accepting null or a
 * boolean, integer or enumerated variable. This definition keeps the inherited CanHostChildren
 * value.
 */
using System;


using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.Core;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor {
    public class DigitalSetterGadgetDefinition : LinkedGadgetBaseDefinition, ITargetValidatedGadgetDefinition {
        private static readonly Uri iconUri = new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/hmitext_digitalsetter.png");

        public DigitalSetterGadgetDefinition()
            : base() {

        }

        public override string Category {
            get { return HmiTextGadgetCategoryNames.MainCategory; }
        }

        public const string DigitalSetterGadgetName = "Digital Setter";

        public override string Name {
            get { return DigitalSetterGadgetName; }
        }

        public override Uri Icon {
            get { return iconUri; }
        }

        public override Type Type {
            get { return typeof(DigitalSetterGadget); }
        }

        /// <summary>
        /// Built on first access, initialised by the text gadget manager, and shared across all
        /// instances.
        /// </summary>
        private static readonly Lazy<IHmiTextGadget> m_Empty = new Lazy<IHmiTextGadget>(() => {
            IHmiTextGadget o = new DigitalSetterGadget();
            HmiTextGadgetManager.Current.InitHmiTextGadget(o);
            return o;
        });

        public override IHmiTextGadget EmptyInstance {
            get { return m_Empty.Value; }
        }

        /// <summary>
        /// A null target returns true before GetVariableType is reached; a real variable returns
        /// false.
        /// </summary>
        public bool IsValidForTarget(object target) {
            if (target == null) {
                return true;
            }
            var variableType = target.GetVariableType();
            return variableType.IsBoolVariableType() || variableType.IsIntegerVariableType() || variableType.IsEnumeratedType();
        }

        /// <summary>
        /// Delegates to the single-argument overload; the gadgets are not examined.
        /// </summary>
        public bool IsValidForTarget(object target, IHmiGadget[] gadgets) {
            return IsValidForTarget(target);
        }
    }
}
