/*
 * Describes one statistic entry: an id, a value that is either a double or a string, an optional
 * weight, an operation and an optional unit. Constructors without a weight use 0; the object-typed
 * ones check the runtime type, and equality compares id, value, operation and unit.
 */
using RALROVO.Core.Platforms;
using System;

namespace RALROVO.StatServer.Shared
{
    public class MessageData
    {
        #region members

        public string Id { get; private set; }
        public object Value { get; private set; }
        public double Weight { get; private set; }
        public MessageOperation Operation { get; private set; }
        public string Unit { get; private set; }

        #endregion

        #region ctors

        public MessageData(string id, double value, MessageOperation operation, string unit = null)
            : this(id, value, 0, operation, unit)
        {
        }

        public MessageData(string id, string value, MessageOperation operation, string unit = null) 
        {
            Id = id;
            Value = value;
            Weight = 0;
            Operation = operation;
            Unit = unit;
        }

        public MessageData(string id, double value, double weight, MessageOperation operation, string unit = null)
        {
            Id = id;
            Value = value;
            Weight = weight;
            Operation = operation;
            Unit = unit;
        }

        /// <summary>
        /// Chosen only when the argument's static type is object; an integer boxed as object, such
        /// as 5, is an Int32 at run time and is rejected by the check below.
        /// </summary>
        public MessageData(string id, object value, MessageOperation operation, string unit = null)
            : this(id, value, 0, operation, unit)
        {
        }

        public MessageData(string id, object value, double weight, MessageOperation operation, string unit = null)
        {
            // Only double and string are allowed because MessageEncoderDecoder writes just those
            // two value types; anything else throws before any field is set.
            if (value.GetType() != typeof(double)
                && value.GetType() != typeof(string))
            {
                throw new NotSupportedException("This type for value is not supported: " + value.GetType().FullName);
            }

            Id = id;
            Value = value;
            Weight = weight;
            Operation = operation;
            Unit = unit;
        }

        #endregion

        /// <summary>
        /// Weight is neither hashed nor compared in Equals, so entries that differ only in weight
        /// hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = Id.GetHashCode() ^ Value.GetHashCode() ^ Operation.GetHashCode();
            if (Unit != null)
            {
                hashCode ^= Unit.GetHashCode();
            }

            return hashCode;
        }

        public override bool Equals(object obj)
        {
            var md = obj as MessageData;
            if (md == null)
                return false;
            return md.Id == Id
                && Object.Equals(md.Value, Value)
                && md.Operation == Operation
                && md.Unit == Unit;
        }
    }
}
