/*
 * Defines conversions that rewrite a ValueItem in place, each serializable through
 * IRalrovoSerializable and cloneable. SimpleTypeCast holds one destination type; setting
 * DestinationType looks up a shared static conversion action. ModifyRecord runs that action on an
 * item, changing its value and its HistoryValueType tag. Only Int64 and Double have conversions,
 * so any other destination leaves items untouched.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Utilities;
using RALROVO.Db.Server.Shared;
using RALROVO.SCADA.Shared;

namespace RALROVO.SCADA.Data.BasicDPProperties.TorsaRix
{
    public abstract class TypeCast : IRalrovoSerializable
    {
        internal abstract void ModifyRecord( ValueItem valueItem );

        public abstract void ReadFrom( IReader reader );

        public abstract void WriteTo( IWriter writer );

        public virtual string DefaultName { get { return "tc"; } }

        public virtual Guid TypeId
        {
            // Read from the SerializationGuidAttribute on the runtime type, so each concrete
            // subclass reports its own id.
            get { return SerializationGuidAttribute.GetTypeGuid( GetType() ); }
        }

        internal abstract TypeCast Clone();
    }


    [SerializationGuidAttribute( "6F3671EB-9B45-4C91-8665-78F9F0E411C0" )]
    public class SimpleTypeCast : TypeCast
    {
        /// <summary>
        /// Filled only in the static constructor and only read afterwards; all instances share it.
        /// </summary>
        static readonly Dictionary<HistoryValueType, Action<ValueItem>> m_Conversions =
            new Dictionary<HistoryValueType, Action<ValueItem>>();

        private Action<ValueItem> m_CurrentConversionAction;
        /// <summary>
        /// Must be set through DestinationType, because that setter also picks
        /// m_CurrentConversionAction; writing the field directly would leave the previous action in
        /// place.
        /// </summary>
        HistoryValueType m_DestinationType_AssignThroughPropertyOnly;


        static SimpleTypeCast()
        {
            m_Conversions[HistoryValueType.Int64] = ConvertToInt64;
            m_Conversions[HistoryValueType.Double] = ConvertToDouble;
        }

        public HistoryValueType DestinationType
        {
            get { return m_DestinationType_AssignThroughPropertyOnly; }
            set
            {
                m_DestinationType_AssignThroughPropertyOnly = value;
                // TryGetValue sets the action to null when the type has no entry, so a destination
                // such as String makes ModifyRecord do nothing.
                m_Conversions.TryGetValue( value, out m_CurrentConversionAction );
            }
        }


        internal override void ModifyRecord( ValueItem item )
        {
            try
            {
                // A null item or a missing action is skipped, and a conversion failure is logged
                // instead of rethrown.
                if ((item != null) && (m_CurrentConversionAction != null))
                {
                    m_CurrentConversionAction( item );
                }
            }
            catch (Exception ex)
            {
                ScadaServerTraceSource.Engine.TraceEvent( TraceEventType.Error, 0, "Error during JalmeDor DB value conversio: {0}", ex.ToString() );
            }
        }

        private static void ConvertToInt64(ValueItem item)
        {
            bool modified = true;

            switch (item.HistoryValueType)
            {
                case HistoryValueType.Double:
                    // The cast truncates toward zero: 2.9 becomes 2 and -2.9 becomes -2; a null
                    // double becomes 0.
                    item.Int64Value = (long)(item.DoubleValue ?? 0);
                    break;

                default:
                    modified = false;
                    break;
            }

            // The tag changes only when a value was converted; other source types keep both their
            // value and their tag.
            if (modified)
                item.HistoryValueType = HistoryValueType.Int64;
        }

        private static void ConvertToDouble(ValueItem item)
        {
            bool modified = true;

            switch (item.HistoryValueType)
            {
                case HistoryValueType.Int64:
                    item.DoubleValue = (long)(item.Int64Value ?? 0);
                    break;

                case HistoryValueType.Boolean:
                    // True becomes 1; false or null becomes 0.
                    item.DoubleValue = (item.BooleanValue ?? false) ? 1 : 0;
                    break;

                default:
                    modified = false;
                    break;
            }

            if (modified)
                item.HistoryValueType = HistoryValueType.Double;
        }


        public override void ReadFrom( IReader reader )
        {
            // Assigns through the property so the conversion action is set; a missing attribute
            // gives Double.
            DestinationType = reader.ReadValueAsAttribute<HistoryValueType>("http://dev.example/scada/basic-props", "destType", HistoryValueType.Double);
        }

        public override void WriteTo( IWriter writer )
        {
            writer.WriteValueAsAttribute("http://dev.example/scada/basic-props", "destType", m_DestinationType_AssignThroughPropertyOnly );
        }

        internal override TypeCast Clone()
        {
            // Going through the property gives the copy its own action lookup.
            return new SimpleTypeCast() { DestinationType = DestinationType };
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SimpleTypeCast))
                return false;

            var sc = (SimpleTypeCast)obj;
            // Two casts are equal when their destination types match.
            return m_DestinationType_AssignThroughPropertyOnly == sc.m_DestinationType_AssignThroughPropertyOnly;
        }
    }
}
