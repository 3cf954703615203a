/*
 * Describes the "Static Text" HMI text gadget to the editor: the main category, the name, the icon
 * and the StaticTextGadget type to create. It allows child entries and provides a shared empty
 * instance.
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
    public class StaticTextGadgetDefinition : HmiTextGadgetBaseDefinition
    {
        public const string StaticTextGadgetName = "Static Text";

        private static readonly Uri iconUri = new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/hmitext_statictext.png", UriKind.Absolute); 

        public override string Category
        {
            get { return HmiTextGadgetCategoryNames.MainCategory; }
        }


        public override string Name
        {
            get { return StaticTextGadgetName; }
        }

        public override Uri Icon
        {
            get { return iconUri; }
        }


       
        public StaticTextGadgetDefinition()
            : base()
        { }



        public override System.Type Type
        {
            get
            {
                return typeof(StaticTextGadget);
            }
        }

        /// <summary>
        /// Returns true, so child entries may be placed under a static text gadget.
        /// </summary>
        public override bool CanHostChildren
        {
            get
            {
                return true;
            }
        }
       
        /// <summary>
        /// Built and initialized through HmiTextGadgetManager on the first read of EmptyInstance,
        /// and then reused for every later read.
        /// </summary>
        static readonly Lazy<IHmiTextGadget> m_Empty = new Lazy<IHmiTextGadget>(() =>
        {
            IHmiTextGadget ret = new StaticTextGadget();
            HmiTextGadgetManager.Current.InitHmiTextGadget(ret, null);
            return ret;
        });

        public override IHmiTextGadget EmptyInstance
        {
            get { return m_Empty.Value; }
        }
    }
}
