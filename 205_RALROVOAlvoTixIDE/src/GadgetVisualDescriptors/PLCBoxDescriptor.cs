/*
 * Wraps an FBDDescription and exposes its group, name and help fields as read-only properties. It
 * also holds a terminal list, which starts empty, and a minimum size, which starts at 10 by 10.
 * Callers fill both in after construction.
 */
using System;
using System.Collections;

using RALROVO.EvaluationEngine.FBD;

namespace RALROVO.AlvoTix.IDE.GadgetVisualDescriptors
{
	public class PLCBoxDescriptor
    {
        public readonly FBDDescription desc;
        
		public ArrayList terminals;

		public int minWidth, minHeight;

        public string LibraryName
        {
            get
            {
                return desc.Group;
            }
        }

        public string BoxTypeName
        {
            get
            {
                return desc.Name;
            }
        }

        public string Description
        {
            get
            {
                return desc.Name;
            }
        }

        public string HelpFile
        {
            get
            {
                return desc.HelpFile;
            }
        }

        public string HelpKeyword
        {
            get
            {
                return desc.HelpKeyword;
            }
        }

        public string ShortBoxTypeName
        {
            get
            {
                string name = BoxTypeName;

                // The name is cut at the first '(' if there is one, so "ADD(INT)" becomes "ADD". A
                // name with no parenthesis is returned whole, and a name starting with '(' becomes
                // empty.
                int i = name.IndexOf('(');
                if (i >= 0)
                {
                    name = name.Substring(0, i);
                }
                return name;
            }
        }

		public PLCBoxDescriptor(FBDDescription Desc)
		{
			terminals = new ArrayList();
			minWidth = minHeight = 10;
			desc = Desc;
		}
	}
}
