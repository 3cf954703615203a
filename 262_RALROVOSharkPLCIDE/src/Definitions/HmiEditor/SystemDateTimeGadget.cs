/*
 * Holds two HMI text gadget definitions, one for the system date-time setter and one for the
 * system date-time indicator. Both use the main category and the same icon image, and each creates
 * its own gadget type. The indicator overrides CanHostChildren to return false, while the setter
 * keeps the base value. Each definition lazily builds one shared empty instance through
 * HmiTextGadgetManager.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Resources;
using System.ComponentModel;
using RALROVO.SharkPLC.Compiler.STLib;
using System.CodeDom.Compiler;
using RALROVO.SharkPLC.Compiler;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    public class SystemDateTimeSetterGadgetDefinition : HmiTextGadgetBaseDefinition
    {
        public const string SystemDateTimeSetterGadgetName = "System DateTime Setter";

        private static readonly Uri iconUri = new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/hmitext_systemdatetime.png", UriKind.Absolute);


        public override string Category
        {
            get { return HmiTextGadgetCategoryNames.MainCategory; }
        }


        public override string Name
        {
            get { return SystemDateTimeSetterGadgetName; }
        }

        public override Uri Icon
        {
            get { return iconUri; }
        }



        public SystemDateTimeSetterGadgetDefinition()
            : base()
        { }

        public override System.Type Type
        {
            get
            {
                return typeof(SystemDateTimeSetterGadget);
            }
        }

        /// <summary>
        /// Created and initialized on the first read of EmptyInstance, and then shared by all
        /// setter definitions.
        /// </summary>
        static readonly Lazy<IHmiTextGadget> m_Empty = new Lazy<IHmiTextGadget>(() =>
        {
            IHmiTextGadget ret = new SystemDateTimeSetterGadget();
            HmiTextGadgetManager.Current.InitHmiTextGadget(ret, null);
            return ret;
        });

        public override IHmiTextGadget EmptyInstance
        {
            get { return m_Empty.Value; }
        }
    }

    public class SystemDateTimeGadgetIndicatorDefinition : HmiTextGadgetBaseDefinition
    {
        public const string SystemDateTimeGadgetName = "System DateTime Indicator";

        /// <summary>
        /// Points to the same image as the setter definition, so both gadgets show the same icon.
        /// </summary>
        private static readonly Uri iconUri = new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/hmitext_systemdatetime.png", UriKind.Absolute);


        public override string Category
        {
            get { return HmiTextGadgetCategoryNames.MainCategory; }
        }


        public override string Name
        {
            get { return SystemDateTimeGadgetName; }
        }

        public override Uri Icon
        {
            get { return iconUri; }
        }



        public SystemDateTimeGadgetIndicatorDefinition()
            : base()
        { }

        public override System.Type Type
        {
            get
            {
                return typeof(SystemDateTimeIndicatorGadget);
            }
        }

        /// <summary>
        /// Returns false, so no child entries may be placed under the indicator.
        /// </summary>
        public override bool CanHostChildren
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Created and initialized on the first read of EmptyInstance, and then shared by all
        /// indicator definitions.
        /// </summary>
        static readonly Lazy<IHmiTextGadget> m_Empty = new Lazy<IHmiTextGadget>(() =>
        {
            IHmiTextGadget ret = new SystemDateTimeIndicatorGadget();
            HmiTextGadgetManager.Current.InitHmiTextGadget(ret, null);
            return ret;
        });

        public override IHmiTextGadget EmptyInstance
        {
            get { return m_Empty.Value; }
        }
    }
}
