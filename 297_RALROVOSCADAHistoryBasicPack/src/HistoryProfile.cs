/*
 * Abstract base for serializable history profiles that holds access flags, a trigger set and an
 * id, while each subclass supplies ReadFrom and WriteTo for its own fields. The constructor always
 * creates an empty HistoryTriggers, so Triggers is non-null until a caller assigns null.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.History.BasicPack
{
    public abstract class HistoryProfile : IRalrovoSerializable
    {
        //-----------consts---------
        public const string HistoryConfigurationXmlNamespace = 
            "http://config.example/scada/history/config";

        //----member variables--------
        private HistoryAccess m_Access;
        private HistoryTriggers m_Triggers;
        /// <summary>
        /// Internal rather than private so assembly code such as TorsaRixProfile.CreateDefault can
        /// set the id in an object initializer.
        /// </summary>
        internal string m_Id;

        //------public properties
        #region properties
        public HistoryAccess Access
        {
            get { return m_Access; }
            set { m_Access = value; }
        }

        public HistoryTriggers Triggers
        {
            get { return m_Triggers; }
            set { m_Triggers = value; }
        }

        public string Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        #endregion //!properties

        public abstract void ReadFrom(IReader reader);

        public abstract void WriteTo(IWriter writer);

        //----constructors-----
        public HistoryProfile()
        {
            m_Triggers = new HistoryTriggers();
        }

        public virtual string DefaultName
        {
            get { return "hp"; }
        }

        public Guid TypeId
        {
            // Resolved from the runtime type rather than HistoryProfile, so each subclass reports
            // the id from its own SerializationGuid attribute.
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }
    }
}
