/*
 * Internal class with only an empty constructor; it holds no properties or state.
 */
#pragma warning disable 1591


namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.Gadgets.One
{			
	internal class HmiTextGadgetProperties
	{    
        public HmiTextGadgetProperties()
        {
            
        }
	}
}
