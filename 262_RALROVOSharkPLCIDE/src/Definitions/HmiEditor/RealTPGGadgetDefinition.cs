/*
 * Describes the "TPG Real" HMI text gadget to the editor: the main category, the name, the icon,
 * the RealTPGGadget type to create and a shared empty instance. IsValidForTarget accepts an unset
 * target, or a function block variable whose property-grid descriptor is an ITpgTypeDescriptor
 * with a float value type.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Resources;
using System.ComponentModel;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules;
using RALROVO.Core.Collections;
using RALROVO.Core;
using System.CodeDom.Compiler;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    public class RealTPGGadgetDefinition : TPGGadgetBaseDefinition, ITargetValidatedGadgetDefinition
    {
        public const string RealTPGGadgetName = "TPG Real";

        private static readonly Uri iconUri = new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/hmitext_realtpg.png", UriKind.Absolute);
        public RealTPGGadgetDefinition()
            : base()
        { }

        public override string Category
        {
            get { return HmiTextGadgetCategoryNames.MainCategory; }
        }

        public override string Name
        {
            get { return RealTPGGadgetName; }
        }

        public override Uri Icon
        {
            get { return iconUri; }
        }

        public override System.Type Type
        {
            get
            {
                return typeof(RealTPGGadget);
            }
        }


        /// <summary>
        /// Created and initialized on the first read of EmptyInstance, and then shared by every
        /// instance of this definition.
        /// </summary>
        static readonly Lazy<IHmiTextGadget> m_Empty = new Lazy<IHmiTextGadget>(() =>
        {
            var ret = new RealTPGGadget();
            HmiTextGadgetManager.Current.InitHmiTextGadget(ret, null);
            return ret;
        });

        public override IHmiTextGadget EmptyInstance
        {
            get { return m_Empty.Value; }
        }

        public bool IsValidForTarget(object target)
        {
            if (target == null)
            {   // gadget's could have a null target to show that the target is not set
                return true;
            }
            RALROVO.SharkPLC.Compiler.STLib.Type type = target.GetVariableType(true);
            if (type is FunctionBlockType)
            {
                ITpgTypeDescriptor descriptor = PropertyGridDescriptorManager.Current.TryGetDescriptor(type) as ITpgTypeDescriptor;
                // Only a float value type passes. A function block with no TPG descriptor, or with
                // any other value type such as ushort, is rejected.
                if (descriptor != null && descriptor.ValueType.Equals(typeof(float)))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The gadgets array is not used, so the result depends only on the target.
        /// </summary>
        public bool IsValidForTarget(object target, IHmiGadget[] gadgets)
        {
            return IsValidForTarget(target);
        }
    }
}
