using System;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// Category data shown in the gadget toolbox. Neither the path nor the icon is checked for null
    /// here.
    /// </summary>
    public class HmiGadgetCategoryMetadata
    {
        private string m_Path;
        private Uri m_IconUri;

        public HmiGadgetCategoryMetadata(string path, Uri iconUri)
        {
            m_Path = path;
            m_IconUri = iconUri;
        }

        /// <summary>
        /// Path to display in all gadgets toolbox
        /// </summary>
        public string Path => m_Path;

        /// <summary>
        /// Icon to display in all gadgets toolbox
        /// </summary>
        public Uri Icon => m_IconUri;
    }
}
