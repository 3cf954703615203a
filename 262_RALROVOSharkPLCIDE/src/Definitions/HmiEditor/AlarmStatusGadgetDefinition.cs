/*
 * Describes the alarm-status text gadget to the HMI editor: its category, display name, icon,
 * gadget type and a shared empty instance. It also decides which variables the gadget may be
 * linked to. A target qualifies only when its variable type is a function block type for which the
 * property-grid descriptor manager returns an AlarmTypeDescriptor.
 */
using System;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.Core;
using RALROVO.SharkPLC.IDE.Hmi.Base;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor {
    public class AlarmStatusGadgetDefinition : LinkedGadgetBaseDefinition, ITargetValidatedGadgetDefinition {
        private static readonly Uri iconUri = new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/hmitext_alarmstatus.png");

        public AlarmStatusGadgetDefinition() : base() {

        }

        public override string Category {
            get { return HmiTextGadgetCategoryNames.MainCategory; }
        }

        public const string AlarmStatusGadgetName = "Alarm";

        public override Uri Icon {
            get { return iconUri; }
        }

        public override string Name {
            get { return AlarmStatusGadgetName; }
        }

        public override Type Type {
            get { return typeof(AlarmStatusGadget); }
        }

        /// <summary>
        /// Built once, on first access, and shared by every instance of this definition because the
        /// field is static; the text gadget manager initialises the gadget before it is handed out.
        /// </summary>
        private static readonly Lazy<IHmiTextGadget> m_Empty = new Lazy<IHmiTextGadget>(() => {
            IHmiTextGadget o = new AlarmStatusGadget();
            HmiTextGadgetManager.Current.InitHmiTextGadget(o);
            return o;
        });

        public override IHmiTextGadget EmptyInstance {
            get { return m_Empty.Value; }
        }

        /// <summary>
        /// A null target is accepted. Any other target whose variable type is not a function block
        /// with an alarm descriptor gives false.
        /// </summary>
        public bool IsValidForTarget(object target) {
            if (target == null) {
                return true;
            }
            var variableType = target.GetVariableType();
            var fbt = variableType as RALROVO.SharkPLC.Compiler.STLib.FunctionBlockType;
            if(fbt != null) {
                var alarmDescriptor = PropertyGridDescriptorManager.Current.TryGetDescriptor(fbt) as AlarmTypeDescriptor;
                if(alarmDescriptor != null) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The gadget array is ignored; only the target decides.
        /// </summary>
        public bool IsValidForTarget(object target, IHmiGadget[] gadgets) {
            return IsValidForTarget(target);
        }
    }
}
