/*
 * Wraps a single string Id as a value type that compares, hashes and prints by that Id. It can be
 * serialized both through the IReader/IWriter attribute format and through .NET ISerializable.
 */
using System;
using System.Runtime.Serialization;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	[Serializable]
    [SerializationGuid("BD8503C7-83C1-4347-81B9-E097BF628B71")]
    public struct ActiveStateMapping : IRalrovoSerializable, ISerializable
    {
		/// <summary>
		/// string.Format turns a null Id into an empty string.
		/// </summary>
		public override string ToString()
        {
            return string.Format("{0}", Id);
        }

        public string Id;
        public ActiveStateMapping(string id)
        {
            this.Id = id;
        }

        /// <summary>
        /// Uses string equality, which is case-sensitive and ordinal. A null Id and an empty Id are
        /// not equal.
        /// </summary>
        public static bool operator ==(ActiveStateMapping x, ActiveStateMapping y)
        {
            return x.Id == y.Id;
        }

        public static bool operator !=(ActiveStateMapping x, ActiveStateMapping y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            // An exact type match is required, so null or any other type yields false before the
            // unboxing cast.
            if (obj == null || obj.GetType() != typeof(ActiveStateMapping)) return false;
            return this == (ActiveStateMapping)obj;
        }

        public override int GetHashCode()
        {
            // A null Id hashes to 0, which stays consistent with == because two null Ids compare
            // equal.
            if (Id == null) return 0;
            return Id.GetHashCode();
        }
        #region *Implementations*
        #region *IRalrovoSerializable
        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }
        public string DefaultName { get { return "actMapState"; } }
        public void ReadFrom(IReader reader)
        {
            // When the attribute is absent, Id becomes an empty string rather than null.
            Id = reader.ReadValueAsAttribute<string>(
                    "http://dev.example/scada/basic-props",
                    "id",
                    string.Empty);

        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.example/scada/basic-props",
                    "id",
                    Id
                    );
        }
        #endregion
		#region ISerializable Members
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The key "id" must match the one read by the deserialization constructor below.
            info.AddValue("id", Id, typeof(System.String));
        }
        public ActiveStateMapping(SerializationInfo info, StreamingContext context)
        {
            Id = (System.String)info.GetValue("id", typeof(System.String));
        }
        #endregion
        #endregion
    }
}
