/*
 * Stands for a library of visual box descriptors, but ParseXML does nothing and GetDescriptor
 * returns null for every name.
 */
using System.Xml.Schema;
using RALROVO.AlvoTix.IDE.GadgetVisualDescriptors;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
    public class PLCVisualBoxDescriptionLibrary
    {
        public PLCVisualBoxDescriptionLibrary()
        {
        }

        public void ParseXML()
        {
        }

        public PLCBoxDescriptor GetDescriptor(string p_dll_name, string p_box_group, string p_box_name)
        {
                return null;
        }
    }
}
