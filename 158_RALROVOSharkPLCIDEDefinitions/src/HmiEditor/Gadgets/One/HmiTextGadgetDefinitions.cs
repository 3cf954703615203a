/*
 * Creates the one definition of the text setter gadget and exports it through MEF as an
 * IHmiGadgetDefinition. The definition ties together its name, category, 16-pixel icon and gadget
 * type.
 */
using System;
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.Gadgets.One
{
	public static class HmiTextGadgetDefinitions
	{	
        /// <summary>
        /// TextSetterGadget.GadgetDefinition returns this same static instance.
        /// </summary>
        [Export( typeof( IHmiGadgetDefinition ) )]
        public static readonly HmiTextGadgetBaseDefinition TextSetterGadget = new HmiTextGadgetDefinitionGeneric
            ( "Text Setter",
              HmiTextGadgetCategoryNames.MainCategory,
              new Uri( "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.Gadgets.1;component/Resources/Images/Gadgets/textSetter_16.png" ),
              typeof( TextSetterGadget ),
              "RALROVO.SharkPLC.IDE.Definitions.HmiEditor.Gadgets.One.TextSetterGadgetDefinition",
              emptyInstanceFactory: null );
	}
}
