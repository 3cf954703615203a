using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Reflection;
using System.Resources;

using RALROVO.EvaluationEngine.FBD;

namespace RALROVO.AlvoTix.FBDAdvancedControl
{
    public class LibraryManipulation: IFBDLibraryAccessor, IEnumerable
    {
        #region Definitions

        private const string ADVANCED_CONTROL_GROUP = "Special Control Boxes";

        #endregion

  
        #region Members

        ArrayList m_available_boxes;

        /// <summary>
        /// This identity must stay fixed, since saved diagrams refer to the library by it.
        /// </summary>
        private static readonly Guid m_library_guid = new Guid("E60A1B90-977C-4a3e-BE38-28CA7A3506B7");
        
        #endregion


        #region Construction

        //**************************************************
        private string GetResourceString(ResourceManager res_man, string key)
        {
            if (res_man == null)
            {
                return key;
            }

            // GetString returns null for a missing key, so the key itself is shown as the
            // description instead of nothing.
            string text = res_man.GetString(key);
            if (text != null)
            {
                return text;
            }

            return key;
        }

        //**************************************************
        public LibraryManipulation()
        {
            m_available_boxes = new ArrayList();

            // A missing resource file surfaces on first GetString, not here, and that exception is
            // not caught by GetResourceString.
            ResourceManager res_man = new ResourceManager("RALROVO.AlvoTix.FBDAdvancedControl.Resources.Strings", Assembly.GetExecutingAssembly());

            // The prototype nodes are built with Guid.Empty; they serve only to describe and
            // identify the block type, not as live instances.
            m_available_boxes.Add(new AlvoTixAdvancedControlBoxesDescription(ADVANCED_CONTROL_GROUP, "System simulation (C1)", GetResourceString(res_man, "C1_DESC"), "C1", new C1_SystemSimulationNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixAdvancedControlBoxesDescription(ADVANCED_CONTROL_GROUP, "System identification (C2)", GetResourceString(res_man, "C2_DESC"), "C2", new C2_SystemIdentificationNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixAdvancedControlBoxesDescription(ADVANCED_CONTROL_GROUP, "String decomposition (C100)", GetResourceString(res_man, "C100_DESC"), "C100", new C100_StringDecompositionNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixAdvancedControlBoxesDescription(ADVANCED_CONTROL_GROUP, "String composition (C101)", GetResourceString(res_man, "C101_DESC"), "C101", new C101_StringCompositionNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixAdvancedControlBoxesDescription(ADVANCED_CONTROL_GROUP, "String multiplexer (C102)", GetResourceString(res_man, "C102_DESC"), "C102", new C102_StringMultiplexer(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixAdvancedControlBoxesDescription(ADVANCED_CONTROL_GROUP, "String to Int64 mapping (C103)", GetResourceString(res_man, "C103_DESC"), "C103", new C103_StringToInt64MappingNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixAdvancedControlBoxesDescription(ADVANCED_CONTROL_GROUP, "TORRIREN Tank Control (C200)", GetResourceString(res_man, "C200_DESC"), "C200", new C200_TORRIRENTankControlNode(Guid.Empty)));
#if C201_TERMINALS // C201 is left out of the build: its CreateTerminals never came
            m_available_boxes.Add(new AlvoTixAdvancedControlBoxesDescription(ADVANCED_CONTROL_GROUP, "TORRIREN Tank Supervision (C201)", GetResourceString(res_man, "C201_DESC"), "C201", new C201_TORRIRENTankSupervisionNode(Guid.Empty)));
#endif
            m_available_boxes.Add(new AlvoTixAdvancedControlBoxesDescription(ADVANCED_CONTROL_GROUP, "TORRIREN Tank Selection (C202)", GetResourceString(res_man, "C202_DESC"), "C202", new C202_TORRIRENTankSelectionNode(Guid.Empty)));
        }

        #endregion


        #region IFBDLibraryAccess Members

        public Guid LibraryGUID
        {
            get 
            { 
                return m_library_guid; 
            }
        }

        public string LibraryName
        {
            get 
            { 
                return "Advanced control blocks";
            }
        }

        //**************************************************
        public FBDDescription GetFBD(string group, string name)
        {
        	foreach (FBDDescription fbd_descr in m_available_boxes)
                {
             	    // Both name and group must match exactly and case-sensitively; the first match
             	    // in registration order wins, and null means no such block.
             	    if (fbd_descr.Name == name && fbd_descr.Group == group)
             	    {
             		    return fbd_descr;
             	    }
                }

            return null;
        }

        //**************************************************
        public FBDDescription GetFBD(FunctionNode node)
        {
        	foreach (FBDDescription fbd_descr in m_available_boxes)
                {
                    // Lookup by node goes through the description's TypeEquals rather than GUID,
                    // so any instance of a registered block type finds its entry.
                    if (fbd_descr.TypeEquals(node))
                    {
                        return fbd_descr;
                    }
                }
                
            return null;
        }

        //**************************************************
        public FunctionNode CreateNode(string type_name, Guid guid)
        {
            // Type.GetType resolves only assembly-qualified names or types in this assembly or
            // mscorlib; for anything else it returns null and Activator.CreateInstance then
            // throws. A type without a public parameterless constructor also throws, while a type
            // that is not a FunctionNode yields null.
            FunctionNode node = Activator.CreateInstance(Type.GetType(type_name)) as FunctionNode;

            // An empty guid keeps whatever GUID the parameterless constructor assigned, so callers
            // pass Guid.Empty to mean "no specific identity".
            if(node != null && guid != Guid.Empty)
            {
                node.GUID = guid;
            }

            return node;
        }
        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            // Enumeration yields the descriptions in the order they were added in the constructor.
            return m_available_boxes.GetEnumerator();
        }

        #endregion

    }
}
