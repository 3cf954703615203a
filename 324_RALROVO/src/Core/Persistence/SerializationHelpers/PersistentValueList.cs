#region

using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

#endregion

namespace RALROVO.Core.Persistence.SerializationHelpers
{
    /// <summary>
    /// A list of plain values or serializable objects; plain values are boxed one by one so they
    /// can be written as objects.
    /// </summary>
    public class PersistentValueList<T> : List<T>, IRalrovoSerializable
    {
        public PersistentValueList() 
        {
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
            // Throws on access, like PersistentList.
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Writes the content of this persistence class to the <see cref="IWriter"/> <paramref name="writer"/>
        /// </summary>
        void IRalrovoSerializable.WriteTo (IWriter writer)
        {
            // Decides by T, not by the items: T counts as serializable when it is the interface
            // itself or implements it, matched by full interface name.
            if (typeof (T) == typeof (IRalrovoSerializable) || typeof (T).GetInterface ("RALROVO.Core.Persistence.Serialization.IRalrovoSerializable") != null)
                writer.WriteListOfAbstractObjects ("default", "values", this.OfType<IRalrovoSerializable>());
            else
                writer.WriteListOfObjects ("default", "values", ValueTypeSerializableBox<T>.FromList (this));
        }

        /// <summary>
        /// Reads the content of this persistence class from the <see cref="IReader"/> <paramref name="reader"/>
        /// </summary>
        void IRalrovoSerializable.ReadFrom (IReader reader)
        {
            // Reading replaces the contents; the type test must match the one in WriteTo so the
            // same layout is read back.
            Clear();
            if (typeof (T) == typeof (IRalrovoSerializable) || typeof (T).GetInterface ("RALROVO.Core.Persistence.Serialization.IRalrovoSerializable") != null)
                AddRange (reader.ReadListOfAbstractObjects ("default", "values").Cast<T>());
            else
                AddRange (ValueTypeSerializableBox<T>.ToList (reader.ReadListOfObjects<ValueTypeSerializableBox<T>> ("default", "values")));
        }

        #endregion
    }
}
