/*
 * Defines a serializable setup for a TPG value: a list of items that map an int, double or bool
 * value to a label and a color, plus Type, Min, Max and HasExceptions. Type selects which of an
 * item's values GetItemLabel matches against. Equality compares the items element by element, and
 * Clone copies the list so two setups never share it. ReadFrom and WriteTo store the scalars as
 * attributes and the items as a list of TPGSetupItem objects, each with its own short attribute
 * names.
 */
using System;
using System.Linq;
using System.Windows.Media;

using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuidAttribute("9F812EBF-1F97-471B-8434-ECE128AD203C")]
    public struct TPGSetupValue : IRalrovoSerializable
    {
        
        /// <summary>
        /// One entry of the setup; every field is persisted as an attribute, and missing numeric,
        /// bool or color attributes read back as zero, false or Colors.Black.
        /// </summary>
        [SerializationGuidAttribute("1F684C09-1162-4C51-8EC1-8EE3ACC59087")]
        public struct TPGSetupItem : IRalrovoSerializable
        {
            public long IntValue;
            public double DoubleValue;
            public bool BoolValue;
            public string Label;
            public Color Color;


            public string DefaultName
            {
                get { return "i"; }
            }

            public void ReadFrom(IReader reader)
            {
                IntValue = reader.ReadValueAsAttribute<long>(m_MyNamespace, "iv", 0);
                DoubleValue = reader.ReadValueAsAttribute<double>(m_MyNamespace, "dv", 0);
                BoolValue = reader.ReadValueAsAttribute<bool>(m_MyNamespace, "bv", false);
                Label = reader.ReadValueAsAttribute<string>(m_MyNamespace, "l", "");
                Color = reader.ReadValueAsAttribute<Color>(m_MyNamespace, "c", Colors.Black);
            }

            public Guid TypeId
            {
                get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
            }

            public void WriteTo(IWriter writer)
            {
                writer.WriteValueAsAttribute<long>(m_MyNamespace, "iv", IntValue);
                writer.WriteValueAsAttribute<double>(m_MyNamespace, "dv", DoubleValue);
                writer.WriteValueAsAttribute<bool>(m_MyNamespace, "bv", BoolValue);
                writer.WriteValueAsAttribute<string>(m_MyNamespace, "l", Label);
                writer.WriteValueAsAttribute<Color>(m_MyNamespace, "c", Color);
            }
        }


        private const string m_MyNamespace = "http://dev.jalmedor.eu/scada/basic-props";

        public System.Collections.Generic.List<TPGSetupItem> Items;
        public double Max;
        public double Min;
        public TPGType Type;
        public bool HasExceptions;



        /// <summary>
        /// The default struct value: Items is null and Min and Max are 0, unlike a setup made with
        /// the constructor.
        /// </summary>
        public static readonly TPGSetupValue Empty;

        public TPGSetupValue(TPGType tpgType, bool hasExceptions)
        {
            Type = tpgType;
            // A new setup starts with the full double range and an empty item list.
            Max = double.MaxValue;
            Min = double.MinValue;
            HasExceptions = hasExceptions;
            Items = new System.Collections.Generic.List<TPGSetupItem>();
        }

        public TPGSetupValue Clone()
        {
            TPGSetupValue setupValue = new TPGSetupValue();
            setupValue.Type = this.Type;
            setupValue.HasExceptions = this.HasExceptions;
            // Items holds structs, so copying the list copies every item, and the clone's list can
            // change without affecting this one; a null list stays null.
            setupValue.Items = Items != null ? new System.Collections.Generic.List<TPGSetupItem>(Items) : null;
            setupValue.Max = this.Max;
            setupValue.Min = this.Min;
            return setupValue;
        }


        /// <summary>
        /// Type, Min, Max and HasExceptions must match, and the two Items values must hold equal
        /// items in the same order or both be null.
        /// </summary>
        public static bool operator ==(TPGSetupValue x, TPGSetupValue y)
        {

            // Items are compared with SequenceEqual, which uses TPGSetupItem's inherited
            // field-by-field struct equality, so Color and Label count as well.
            return (x.Type == y.Type) && (x.Max == y.Max) && (x.Min == y.Min) && (x.HasExceptions == y.HasExceptions)
                   &&((x.Items == null && y.Items == null) || (x.Items != null && y.Items != null && x.Items.SequenceEqual(y.Items)));
        }

        public static bool operator !=(TPGSetupValue x, TPGSetupValue y)
        {
            return !(x == y);
        }


        public override bool Equals(object obj)
        {
            if (! (obj is TPGSetupValue)) return false;
            return (this == (TPGSetupValue)obj);
        }

        public override int GetHashCode()
        {
            // Uses only fields that == also requires to match, so equal setups always get equal
            // hashes; setups that differ only in Items, Min or Max share a hash.
            return Type.GetHashCode() ^ HasExceptions.GetHashCode();
        }

        
        public override string ToString()
        {
            return String.Format("Type: {0} Items: {1}", Type, Items != null ? Items.Count : 0);
        }

        
        public string GetItemLabel(long intValue, double doubleValue, bool boolValue)
        {
            // Items must be non-null here, because foreach over a null list throws. Example: with
            // Type Int and items 1 to "On" and 2 to "Off", GetItemLabel(2, 0.5, true) returns
            // "Off" and ignores the double and bool.
            foreach (TPGSetupItem currentItem in Items)
            {
                // The first item that matches under the current Type wins; Universal needs all
                // three values to match, and any other Type matches nothing.
                switch (this.Type)
                {
                    case TPGType.Bool:
                        if (currentItem.BoolValue == boolValue)
                        {
                            return currentItem.Label;
                        }
                        break;

                    case TPGType.Double:
                        if (currentItem.DoubleValue == doubleValue)
                        {
                            return currentItem.Label;
                        }
                        break;

                    case TPGType.Int:
                        if (currentItem.IntValue == intValue)
                        {
                            return currentItem.Label;
                        }
                        break;

                    case TPGType.Universal:
                        if (currentItem.BoolValue == boolValue
                            && currentItem.DoubleValue == doubleValue
                            && currentItem.IntValue == intValue)
                        {
                            return currentItem.Label;
                        }
                        break;
                }
            }

            // Returned when no item matches.
            return string.Empty;
        }


        public string DefaultName
        {
            get { return "TPGSetupValue"; }
        }

        public void ReadFrom(IReader reader)
        {
            // The attribute stores the inverse of HasExceptions, so a missing attribute reads as
            // false and yields HasExceptions true.
            HasExceptions = !reader.ReadValueAsAttribute<bool>(m_MyNamespace, "noExc", false);
            Type = (TPGType)reader.ReadValueAsAttribute<TPGType>(m_MyNamespace, "t", TPGType.Universal);
            // Missing bounds read back as 0, not the constructor's full range.
            Max = reader.ReadValueAsAttribute<double>(m_MyNamespace, "max", 0);
            Min = reader.ReadValueAsAttribute<double>(m_MyNamespace, "min", 0);
            Items = (System.Collections.Generic.List<TPGSetupItem>)reader.ReadListOfObjects<TPGSetupItem>(m_MyNamespace, "items");
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<bool>(m_MyNamespace, "noExc", !HasExceptions, false);
            writer.WriteValueAsAttribute<TPGType>(m_MyNamespace, "t", Type);
            writer.WriteValueAsAttribute<double>(m_MyNamespace, "max", Max);
            writer.WriteValueAsAttribute<double>(m_MyNamespace, "min", Min);

            // A null item list writes no items element.
            if (Items != null)
            {
                writer.WriteListOfObjects<TPGSetupItem>(m_MyNamespace, "items", Items);
            }
        }
    }
}
