/*
 * Describes the boolean TPG text gadget, which derives from the TPG gadget base definition instead
 * of the linked one, and restricts its link target. A target qualifies when its variable type is a
 * function block type whose property-grid descriptor implements ITpgTypeDescriptor with a
 * ValueType equal to bool. A null target is also accepted.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.Core;
using RALROVO.SharkPLC.IDE.Hmi.Base;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor {
    public class BoolTPGGadgetDefinition : TPGGadgetBaseDefinition, ITargetValidatedGadgetDefinition {
        private static readonly Uri iconUri = new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/hmitext_booltpg.png");

        public BoolTPGGadgetDefinition()
            : base() {

        }

        public override string Category {
            get { return HmiTextGadgetCategoryNames.MainCategory; }
        }

        public const string BoolTPGGadgetName = "TPG Bool";

        public override string Name {
            get { return BoolTPGGadgetName; }
        }

        public override Uri Icon {
            get { return iconUri; }
        }

        public override System.Type Type {
            get { return typeof(BoolTPGGadget); }
        }

        /// <summary>
        /// Static, so one initialised empty gadget serves every instance of this definition.
        /// </summary>
        private static readonly Lazy<IHmiTextGadget> m_Empty = new Lazy<IHmiTextGadget>(() => {
            IHmiTextGadget o = new BoolTPGGadget();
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
            var fbt = variableType as FunctionBlockType;
            if(fbt != null) {
                var tpgDescriptor = PropertyGridDescriptorManager.Current.TryGetDescriptor(fbt) as ITpgTypeDescriptor;
                // Both conditions are required. A TPG descriptor whose ValueType is, say, int
                // fails here, and the method falls through to false.
                if(tpgDescriptor != null && tpgDescriptor.ValueType.Equals(typeof(bool))) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The gadget array plays no part in the decision.
        /// </summary>
        public bool IsValidForTarget(object target, IHmiGadget[] gadgets) {
            return IsValidForTarget(target);
        }
    }
}
