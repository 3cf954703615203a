/*
 * A TypeCast is a serializable step that rewrites a ValueItem in place. SimpleTypeCast looks up a
 * conversion in a static table by its destination type and caches the delegate whenever
 * DestinationType is assigned. Only Int64 and Double destinations have conversions, so any other
 * destination leaves items unchanged. Errors during conversion are logged rather than thrown.
 */
using RALROVO.Core.Persistence;
using RALROVO.Db.Server.Shared;
using RALROVO.SCADA.Shared;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack
{
    // Type casting definition
    public abstract class TypeCast : IRalrovoSerializable
    {
        /// <summary>
        /// Changes the given item in place and returns nothing.
        /// </summary>
        internal abstract void ModifyRecord(ValueItem valueItem);

        public TypeCast() { }

        public virtual string DefaultName
        {
            get { return "tc"; }
        }

        public virtual Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public abstract void ReadFrom(IReader reader);

        public abstract void WriteTo(IWriter writer);

        internal abstract TypeCast Clone();
    }


    [SerializationGuid("DC306789-AAF6-43E4-9BF9-358490FCD816")]
    public class SimpleTypeCast : TypeCast
    {       
        /// <summary>
        /// Filled once by the static constructor and only read afterwards.
        /// </summary>
        private static readonly Dictionary<HistoryValueType, Action<ValueItem>> m_Conversions = new Dictionary<HistoryValueType, Action<ValueItem>>();

        /// <summary>
        /// Null when no logger factory exists, so logging below uses a null-conditional call.
        /// </summary>
        private static ILogger m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<SimpleTypeCast>();

        private static void ConvertToInt64(ValueItem item)
        {
            bool wasConvertedToInt64 = true;
            switch (item.HistoryValueType)
            {
                // The cast truncates toward zero, so 2.9 becomes 2 and -2.9 becomes -2, and a null
                // double becomes 0. Items of any other source type, including their type tag, are
                // left as they are.
                case HistoryValueType.Double: item.Int64Value = (Int64)item.DoubleValue.GetValueOrDefault(); break;                
                default: wasConvertedToInt64 = false; break;
            }
            if (wasConvertedToInt64) item.HistoryValueType = HistoryValueType.Int64;
        }

        private static void ConvertToDouble(ValueItem item)
        {
            bool wasConvertedToDouble = true;
            switch (item.HistoryValueType)
            {
                case HistoryValueType.Int64: item.DoubleValue = (double)item.Int64Value.GetValueOrDefault(); break;
                // true becomes 1.0, while false or null becomes 0.0.
                case HistoryValueType.Boolean: item.DoubleValue = item.BooleanValue.GetValueOrDefault() ? 1 : 0; break;                
                default: wasConvertedToDouble = false; break;
            }
            if (wasConvertedToDouble) item.HistoryValueType = HistoryValueType.Double;
        }

        static SimpleTypeCast()
        { 
            m_Conversions[HistoryValueType.Int64] = ConvertToInt64;
            m_Conversions[HistoryValueType.Double] = ConvertToDouble;            
        }

        /// <summary>
        /// Set only by the DestinationType setter, which ReadFrom and Clone both go through, so the
        /// delegate matches the stored type.
        /// </summary>
        private Action<ValueItem> m_CurrentConversionAction;

        private HistoryValueType m_DestinationType_AssignThroughPropertyOnly = HistoryValueType.Double;
        public HistoryValueType DestinationType
        {
            get { return m_DestinationType_AssignThroughPropertyOnly; }
            set
            {
                m_DestinationType_AssignThroughPropertyOnly = value;
                // TryGetValue leaves the delegate null for a type with no entry, such as Boolean,
                // which turns ModifyRecord into a no-op.
                m_Conversions.TryGetValue(value, out m_CurrentConversionAction);
            }
        }

        public SimpleTypeCast()
        { }

        internal override void ModifyRecord(ValueItem item)
        {
            try
            {
                // A null item or a null delegate does nothing.
                if (item != null && m_CurrentConversionAction != null) m_CurrentConversionAction(item);
            }
            catch (Exception ex) 
            {
                m_Logger?.LogError("Error during JalmeDor DB value conversio: {0}", ex.ToString());
            }
        }

        public override void ReadFrom(IReader reader)
        {
            // A missing attribute yields Double, assigned through the property so the conversion
            // delegate is refreshed.
            DestinationType = reader.ReadValueAsAttribute<HistoryValueType>(PropertiesLibrary.HistoryPropertiesXmlNamespace, "destType", HistoryValueType.Double);            
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<HistoryValueType>(PropertiesLibrary.HistoryPropertiesXmlNamespace, "destType", m_DestinationType_AssignThroughPropertyOnly);            
        }

        internal override TypeCast Clone()
        {
            return new SimpleTypeCast() { DestinationType = DestinationType };
        }

        /// <summary>
        /// Hash and equality both depend only on the destination type, so they stay consistent with
        /// each other.
        /// </summary>
        public override int GetHashCode()
        {
            return m_DestinationType_AssignThroughPropertyOnly.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (!(obj is SimpleTypeCast)) return false;
            var vs = (SimpleTypeCast)obj;
            return m_DestinationType_AssignThroughPropertyOnly == vs.m_DestinationType_AssignThroughPropertyOnly;
        }
    }    
}
