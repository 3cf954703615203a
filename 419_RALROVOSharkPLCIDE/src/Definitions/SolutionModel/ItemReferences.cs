/*
 * Holds an array of item references and provides copying, equality and serialization for it. The
 * array may be null, and equality, hashing and writing each handle that case explicitly.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// This structure holds a set of item references.
    /// </summary>
    [SerializationGuid("F7E1B6C6-76FA-45F8-B942-C2EDFD0BD1E8")]
    public struct ItemReferences : IRalrovoSerializable
    {
        public ItemReference[] References;

        /// <summary>
        /// Shallow copy: the array is new, but its entries are the same ItemReference instances, so
        /// replacing an entry in the copy does not affect the original.
        /// </summary>
        public ItemReferences Clone()
        {
            ItemReferences result;
            if (this.References != null)
            {
                int length = this.References.Length;
                result.References = new ItemReference[length];

                for (int i = 0; i < length; i++)
                {
                    result.References[i] = this.References[i];
                }
            }
            else
            {
                result.References = null;
            }
            return result;
        }

        #region Equals

        /// <summary>
        /// Arrays are compared element by element by object identity, not by ItemReference.Equals.
        /// Two arrays holding distinct reference objects with the same ItemId therefore compare
        /// unequal. A null array equals only another null array, so null and an empty array are
        /// unequal.
        /// </summary>
        public static bool operator ==(ItemReferences x, ItemReferences y)
        {
            if (x.References == null && y.References == null)
            {
                return true;
            }

            if ((x.References == null && y.References != null) ||
                (x.References != null && y.References == null))
            {
                return false;
            }

            int length;
            if ((length = x.References.Length) == y.References.Length)
            {
                for (int i = 0; i < length; i++)
                {
                    if (!ReferenceEquals(x.References[i], y.References[i]))
                    {
                        return false;
                    }
                }
                return true;
            }

            return false;
        }

        public static bool operator !=(ItemReferences x, ItemReferences y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(ItemReferences))
            {
                return false;
            }
            else
            {
                return this == (ItemReferences)obj;
            }
        }

        /// <summary>
        /// Only the length is hashed, which stays consistent with == because equal values always
        /// have equal lengths; null and empty both hash to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return this.References != null ? this.References.Length : 0;
        }

        #endregion

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "itemReferences"; }
        }

        public void ReadFrom(IReader reader)
        {
            // When the reader returns null, References keeps whatever value it had before the
            // call.
            var references = reader.ReadListOfObjects<ItemReference>("http://dev.example/shark-ide-2", "refs");

            if (references != null)
            {
                this.References = new ItemReference[references.Count];
                references.CopyTo(this.References, 0);
            }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void WriteTo(IWriter writer)
        {
            // A null or empty array writes nothing, so an empty set is not stored as a list; what
            // it reads back as depends on what the reader returns for a missing list.
            if (this.References != null && this.References.Length != 0)
                writer.WriteListOfObjects("http://dev.example/shark-ide-2", "refs", this.References);
        }

        #endregion
    }
}
