/*
 * Holds one folder node in the gadget explorer tree, named either directly or by the last segment
 * of a category path from metadata, and filled with any given child items. It always reports
 * itself as a folder, and its icon comes only from metadata.
 */
using RALROVO.ApplicationModel.Data;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using System;
using System.Collections.Generic;
using System.Linq;
namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
    public class HmiGadgetCategory : TreeModel, IHmiGadgetExplorerItem
    {
        private HmiGadgetCategoryMetadata m_Metadata;
        private string m_Name;
        public HmiGadgetCategory(string name, IHmiGadgetExplorerItem[] children = null)
        {
            m_Name = name;
            
            if (children != null)
            {
                Children.AddRange(children);
            }
        }
        public HmiGadgetCategory(HmiGadgetCategoryMetadata metadata, IHmiGadgetExplorerItem[] children = null)
        {
            m_Metadata = metadata;
            // The name is the final path segment: a path of "Controls/Buttons" gives "Buttons".
            // The metadata must be non-null here, since its Path is read directly.
            m_Name = m_Metadata.Path.Split('/').LastOrDefault();

            if (children != null)
            {
                Children.AddRange(children);
            }
        }

        /// <summary>
        /// This is null for categories built from a plain name, because no metadata is stored then.
        /// </summary>
        public Uri Icon => m_Metadata?.Icon;
        public bool IsFolder => true;
        public string Name => m_Name;
    }
}
