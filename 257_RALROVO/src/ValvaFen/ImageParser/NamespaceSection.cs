/*
 * Represents a namespace in the image and sorts each child passed to OnChildAdded into lists of
 * types, variables, programs and functions. Each list is exposed through a read-only wrapper built
 * once over it, so whenever a list is replaced its wrapper must be rebuilt too, as the constructor
 * and Clone do. The default namespace made by CreateDefault has no section bytes of its own and
 * skips base parsing.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace RALROVO.SharkPLC.ImageParser
{
    [DebuggerDisplay("nmspc, name = {Name}, meta = {Metadata}, flag = {Flag}")]
    public sealed class NamespaceSection : ProgramPartSection
    {
        #region Fields
        /// <summary>
        /// True only for the namespace built by CreateDefault.
        /// </summary>
        bool m_Default;

        List<ExecSection> m_Functions;
        IList<ExecSection> m_FunctionsRO;

        List<ExecSection> m_Programs;
        IList<ExecSection> m_ProgramsRO;


        List<VariableSection> m_Variables;
        IList<VariableSection> m_VariablesRO;

        List<DataTypeSection> m_Types;
        IList<DataTypeSection> m_TypesRO;

        #endregion

        #region Constructors

        internal NamespaceSection()
        {
            m_Functions = new List<ExecSection>();
            m_FunctionsRO = m_Functions.AsReadOnly();

            m_Programs = new List<ExecSection>();
            m_ProgramsRO = m_Programs.AsReadOnly();

            m_Variables = new List<VariableSection>();
            m_VariablesRO = m_Variables.AsReadOnly();

            m_Types = new List<DataTypeSection>();
            m_TypesRO = m_Types.AsReadOnly();
        }

        /// <summary>
        /// Image's constructor uses this for its DefaultNamespace. The namespace has an empty name
        /// and no parent.
        /// </summary>
        internal static NamespaceSection CreateDefault(Image img)
        {
            return new NamespaceSection() { Name = "", ParentSection = null, Default = true, Image = img };
        }

        #endregion

        #region Properties

        public bool Default
        {
            get
            {
                return m_Default;
            }
            private set
            {
                m_Default = value;
            }
        }

        public IList<ExecSection> Functions
        {
            get { return m_FunctionsRO; }
        }

        public IList<ExecSection> Programs
        {
            get { return m_ProgramsRO; }
        }

        public IList<VariableSection> Variables
        {
            get { return m_VariablesRO; }
        }

        public IList<DataTypeSection> Types
        {
            get { return m_TypesRO; }
        }

        #endregion

        #region Overrides
        internal override void FirstPass(byte[] imageSection, Image image, ImageParserContext context)
        {
            // The default namespace is never read from the image, so there are no bytes for the
            // base pass to parse.
            if(!m_Default)
                base.FirstPass(imageSection, image, context);
        }

        internal override void SecondPass()
        {
            if (!m_Default)
                base.SecondPass();
        }

        internal override void ThirdPass()
        {
        }

        /// <summary>
        /// The type checks are independent, so a child matching more than one kind is recorded in
        /// each matching list.
        /// </summary>
        internal override void OnChildAdded(ProgramPartSection child)
        {
            if(child is DataTypeSection)
                m_Types.Add((DataTypeSection)child);
            if(child is VariableSection)
                m_Variables.Add((VariableSection)child);
            
            if (child is ExecSection)
            {
                // An ExecSection with a null prototype goes into neither Programs nor Functions.
                if (((ExecSection)child).Prototype is ProgramPrototypeSection)
                    m_Programs.Add((ExecSection)child);

                else if (((ExecSection)child).Prototype != null) 
                    m_Functions.Add((ExecSection)child);
            }
        }

        /// <summary>
        /// Image.Parse clones a single shared prototype for every namespace section, so each copy
        /// gets its own lists here. The wrappers are recreated because a wrapper from AsReadOnly
        /// only views the list it was built over.
        /// </summary>
        public override object Clone()
        {
            NamespaceSection cln = (NamespaceSection)base.Clone();
            cln.m_Functions = new List<ExecSection>();
            cln.m_FunctionsRO = cln.m_Functions.AsReadOnly();

            cln.m_Programs = new List<ExecSection>();
            cln.m_ProgramsRO = cln.m_Programs.AsReadOnly();

            cln.m_Variables = new List<VariableSection>();
            cln.m_VariablesRO = cln.m_Variables.AsReadOnly();

            cln.m_Types = new List<DataTypeSection>();
            cln.m_TypesRO = cln.m_Types.AsReadOnly();

            return cln;
        }
        #endregion
    }
}
