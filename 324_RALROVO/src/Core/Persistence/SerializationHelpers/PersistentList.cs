/*
 * Makes a List<T> of serializable items persist itself as a list element named "values". A null
 * namespace falls back to "default", and a null item name selects the list overloads that take no
 * element name. Sealed T uses the concrete-object list calls and other T the abstract ones.
 * ReadFrom mirrors WriteTo's choice, so the same T, namespace and item name must be used when
 * writing and reading.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

#endregion

namespace RALROVO.Core.Persistence.SerializationHelpers
{
    public class PersistentList<T> : List<T>, IRalrovoSerializable where T : IRalrovoSerializable
    {
        private readonly string m_Namespace;
        private readonly string m_ItemName;

        public PersistentList() : this (null, null)
        {
        }

        public PersistentList (string nmspc, string itemName)
        {
            m_Namespace = nmspc;
            m_ItemName = itemName;
        }

        #region IRalrovoSerializable Members

        /// <summary>
        /// Defines the default element name of the appropriate xml element (e.g. "ELEM")
        /// </summary>
        string IRalrovoSerializable.DefaultName
        {
            get { return "list"; }
        }
        Guid IRalrovoSerializable.TypeId
        {
            // Reading TypeId on this list always throws, so it cannot be identified by a type id.
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Writes the content of this persistence class to the <see cref="IWriter"/> <paramref name="writer"/>
        /// </summary>
        void IRalrovoSerializable.WriteTo(IWriter writer)
        {
            // Four cases: item name null or not, T sealed or not. For example, a sealed T with
            // item name "item" leads to WriteListOfObjects(ns, "values", "item", this).
            if (m_ItemName == null)
                if (typeof (T).IsSealed)
                    writer.WriteListOfObjects (m_Namespace ?? "default", "values", this);
                else
                    writer.WriteListOfAbstractObjects (m_Namespace ?? "default", "values", this);
            else
            if (typeof (T).IsSealed)
                writer.WriteListOfObjects (m_Namespace ?? "default", "values", m_ItemName, this);
            else
                writer.WriteListOfAbstractObjects (m_Namespace ?? "default", "values", m_ItemName, this);
        }

        /// <summary>
        /// Reads the content of this persistence class from the <see cref="IReader"/> <paramref name="reader"/>
        /// </summary>
        void IRalrovoSerializable.ReadFrom(IReader reader)
        {
            // Clearing first makes reading replace the items already in the list rather than
            // append to them.
            Clear();
            if (m_ItemName == null)
                if (typeof (T).IsSealed)
                    AddRange (reader.ReadListOfObjects<T> (m_Namespace ?? "default", "values"));
                else
                    AddRange (reader.ReadListOfAbstractObjects (m_Namespace ?? "default", "values").Cast<T>());
            else
            if (typeof (T).IsSealed)
                AddRange (reader.ReadListOfObjects<T> (m_Namespace ?? "default", "values", m_ItemName));
            else
                AddRange (reader.ReadListOfAbstractObjects (m_Namespace ?? "default", "values", m_ItemName).Cast<T>());
        }

        #endregion
    }
}
