/*
 * Describes the "Login" HMI text gadget to the editor: the main category, the name, the icon and
 * the LoginGadget type to create. It also provides a shared empty instance and allows child
 * entries under the gadget.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Resources;
using System.ComponentModel;
using RALROVO.SharkPLC.Compiler.STLib;
using System.CodeDom.Compiler;


namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
  public class LoginGadgetDefinition : HmiTextGadgetBaseDefinition
    {
        public const string LoginGadgetName = "Login";

        private static readonly Uri iconUri = new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/hmitext_login.png", UriKind.Absolute); 

        public LoginGadgetDefinition()
            : base()
        { }

        public override string Category
        {
            get { return HmiTextGadgetCategoryNames.MainCategory; }
        }

        public override string Name
        {
            get { return LoginGadgetName; }
        }

        public override Uri Icon
        {
            get { return iconUri; }
        }


        public override System.Type Type
        {
            get
            {
                return typeof(LoginGadget);
            }
        }

        /// <summary>
        /// Returns true, so child entries may be placed under a Login gadget.
        /// </summary>
        public override bool CanHostChildren
        {
            get
            {
                return true;
            }
        }
       
        /// <summary>
        /// Created and initialized on the first read of EmptyInstance, and that single instance is
        /// returned on every later read.
        /// </summary>
        static readonly Lazy<IHmiTextGadget> m_Empty = new Lazy<IHmiTextGadget>(() =>
        {
            IHmiTextGadget ret = new LoginGadget();
            HmiTextGadgetManager.Current.InitHmiTextGadget(ret, null);
            return ret;
        });

        public override IHmiTextGadget EmptyInstance
        {
            get { return m_Empty.Value; }
        }
    }
}
