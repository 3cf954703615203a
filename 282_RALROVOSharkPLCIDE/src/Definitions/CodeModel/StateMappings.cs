/*
 * Holds state records that pair a value with a description and a colour.
 * PersistentStateDescription keeps all three as strings and reads and writes them as attributes in
 * one XML namespace through the reader and writer interfaces. StateDescription<T> keeps a typed
 * value and gives value-based equality and hashing over its three members.
 */
using RALROVO.Core.Extensions;
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
    public sealed class PersistentStateDescription : IRalrovoSerializable, ICloneable
    {
        private const string Namespace = "http://dev.example/shark-ide-2";

        public string Description { get; set; }
        public string Color { get; set; }
        public string Value { get; set; }

        public object Clone()
        {
            // This is a shallow copy, but all three properties are strings, so reassigning a
            // property on the copy leaves the original unchanged.
            return MemberwiseClone();
        }

        public string DefaultName => "desc";

        public void ReadFrom(IReader reader)
        {
            // Value is read first because it is the fallback for Description; for example, value
            // "3" read with no description attribute gives Description "3".
            Value = reader.ReadValueAsAttribute(Namespace, "value", string.Empty);
            Description = reader.ReadValueAsAttribute(Namespace, "description", Value);
            Color = reader.ReadValueAsAttribute(Namespace, "color", "#000000");
        }

        public Guid TypeId
        {
            get
            {
                // Any caller that asks for a type id gets a NotSupportedException, so this type
                // can only be written where the type id is not requested.
                throw new NotSupportedException();
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(Namespace, "value", Value);
            writer.WriteValueAsAttribute(Namespace, "description", Description);
            writer.WriteValueAsAttribute(Namespace, "color", Color);
        }
    }

    /// <summary>
    /// Represents simple class of Value-Description pair with Color information.
    /// </summary>
    /// <typeparam name="T">Type of Value property.</typeparam>
    public class StateDescription<T> : ICloneable, IEquatable<StateDescription<T>>, IStateDescription
    {
        /// <summary>
        /// Gets the value of the state.
        /// </summary>
        object IStateDescription.Value => this.Value;

        public T Value { get; set; }

        /// <summary>
        /// Gets or sets the description of the state.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the color of the state.
        /// </summary>
        public string Color { get; set; }

        public override int GetHashCode()
        {
            // The three hashes are combined with XOR, and a null member counts as 0, so objects
            // that Equals treats as equal always get the same hash.
            return (Description != null ? Description.GetHashCode() : 0) ^
                   (Color != null ? Color.GetHashCode() : 0) ^
                   (Value != null ? Value.GetHashCode() : 0);
        }

        public override bool Equals(object obj)
        {
            var other = obj as StateDescription<T>;
            return other != null && this.Equals(other);
        }

        public bool Equals(StateDescription<T> other)
        {
            // Strings are compared ordinally with ==, and Value goes through
            // EqualityComparer<T>.Default, which handles null and value types without boxing.
            return other != null && other.Description == this.Description && other.Color == this.Color &&
                   EqualityComparer<T>.Default.Equals(other.Value, this.Value);
        }

        public object Clone()
        {
            // If T is a reference type, the clone shares the same Value instance with the
            // original.
            return MemberwiseClone();
        }

        public override string ToString()
        {
            // For example, Value 1, Description "ON" and Color "#00FF00" give "1 => ON, #00FF00".
            return $"{Value} => {Description}, {Color}";
        }
    }
}
