/*
 * Editable view model for one database key entry. The constructor copies Key, Value and IsKey out
 * of a DbKeyParameters, and GetDbKey builds a fresh DbKeyParameters from the current values. Edits
 * therefore reach a parameters object only when GetDbKey is called.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.SharkPLC.IDE.Definitions;
using System;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using static RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel.DpTableItemProperties;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views
{
    public class DbKeyView
                      : ViewModelBase,
                        ISelectable,
                        IOrderIndex
    {
        String m_Key;
        String m_Value;
        Boolean m_IsKey;
        /// <summary>
        /// Never read from or written to DbKeyParameters; it stays 0 until it is set from outside.
        /// </summary>
        Int32 m_OrderIndex;

        public String Key
        {
            get { return m_Key; }
            set { DoPropertyChange(ref m_Key, "Key", value); }
        }

        public String Value
        {
            get { return m_Value; }
            set { DoPropertyChange(ref m_Value, "Value", value); }
        }

        public Boolean IsKey
        {
            get { return m_IsKey; }
            set { DoPropertyChange(ref m_IsKey, "IsKey", value); }
        }

        public Int32 OrderIndex
        {
            get { return m_OrderIndex; }
            set { DoPropertyChange(ref m_OrderIndex, "OrderIndex", value); }
        }

        public DbKeyView(DbKeyParameters dbKeyParameters)
        {
            Update(dbKeyParameters);
        }

        void Update(DbKeyParameters dbKeyParameters)
        {
            Key     = DbKeyParameters.Key.Get(dbKeyParameters);
            Value   = DbKeyParameters.Value.Get(dbKeyParameters);
            IsKey   = DbKeyParameters.IsKey.Get(dbKeyParameters);
        }

        /// <summary>
        /// Returns a new object on each call. OrderIndex is not carried over, so a round trip keeps
        /// only Key, Value and IsKey.
        /// </summary>
        public DbKeyParameters GetDbKey()
        {
            DbKeyParameters dbKey       = new DbKeyParameters();
            DbKeyParameters.Key.Set(dbKey, Key);
            DbKeyParameters.Value.Set(dbKey, Value);
            DbKeyParameters.IsKey.Set(dbKey, IsKey);
            return dbKey;
        }
    }
}
