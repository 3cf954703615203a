/*
 * Describes a bar-style container control with a numeric range, a bar color, a fill direction and
 * an optional reference to a data point property. Each data point query (used points, property
 * references, occurrences) first lets the base Container report its contents and then adds the
 * bound reference, if there is one. Range, color, direction and reference are serialized as
 * elements in the schema namespace after the base fields.
 */
using RALROVO.SCADA.Modules.Schemas.Occurrences;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("86CF4ECE-945D-4A01-A3DF-26356441C8BF")]
    public class BarBackground : Container
    {
        private double m_Min;
        private double m_Max;
        private ResourceReference m_Reference;
        private string m_BarColor;
        private BarBackgroundDirection m_Direction;

        public double Min
        {
            get { return m_Min; }
            set { m_Min = value; }
        }
        public double Max
        {
            get { return m_Max; }
            set { m_Max = value; }
        }
        public ResourceReference Reference
        {
            get { return m_Reference; }
            set { m_Reference = value; }
        }
        public string BarColor
        {
            get { return m_BarColor; }
            set { m_BarColor = value; }
        }
        public BarBackgroundDirection Direction
        {
            get { return m_Direction; }
            set { m_Direction = value; }
        }

        /// <summary>
        /// The default bar runs from 0.0 to 1.0 in black and fills from the bottom; these match the
        /// fallback values ReadFrom uses for bc and d.
        /// </summary>
        public BarBackground() : this(0.0, 1.0, ColorHelper.BlackColor, BarBackgroundDirection.FromBottom){}
        public BarBackground(double min, double max, string barColor, BarBackgroundDirection direction)
        {
            Min = min;
            Max = max;
            BarColor = barColor;
            Direction = direction;
        }

        /// <summary>
        /// Calls the base first so that container contents are collected, then adds the project and
        /// data point of the bound reference; an unbound bar adds nothing of its own.
        /// </summary>
        public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            base.GetUsedDataPoints(result);
            if (m_Reference != null)
            {
                result.AddUsedDp(m_Reference.GetReferencedProjectId(), m_Reference.GetReferencedDpId());
            }
        }

        internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            base.GetDpPropertyReferences(result);
            if (m_Reference != null)
            {
                result.AddUsedDpProperty(m_Reference.GetReferencedProjectId(), m_Reference.GetReferencedDpId(), m_Reference.GetReferencedPropertyName());
            }            
        }
        /// <summary>
        /// Records the referenced data point against this control's own Name and Id.
        /// </summary>
        public override void FillDataOccurrences(DataOccurrencesRoot dor)
        {
            base.FillDataOccurrences(dor);
            if (m_Reference != null)
            {
                dor.AddDataOccurrence(m_Reference.GetReferencedDpId(), OccurrenceDataType.DataPoint, Name, Id);
            }
        }
        /// <summary>
        /// This overload is used when walking down from a parent: the occurrence is attributed to
        /// the parent control name and id passed in, not to this control, e.g. "unknown" when
        /// ViewBox starts the walk.
        /// </summary>
        public override void FillDataOccurrences(DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {
            base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
            if (m_Reference != null)
            {
                dor.AddDataOccurrence(m_Reference.GetReferencedDpId(), OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
            }
        }

        #region IRalrovoSerializable Members

        public override string DefaultName
        {
            get { return "barBackground"; }
        }

        /// <summary>
        /// Reads the base fields first, then the same elements WriteTo emits; bc and d fall back to
        /// black and FromBottom when absent.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            Min = reader.ReadValueAsElement<double>("http://dev.jalmedor.eu/scada/schemas", "min");
            Max = reader.ReadValueAsElement<double>("http://dev.jalmedor.eu/scada/schemas", "max");
            BarColor = reader.ReadValueAsElement<string>("http://dev.jalmedor.eu/scada/schemas", "bc", ColorHelper.BlackColor);
            Direction = reader.ReadValueAsElement<BarBackgroundDirection>("http://dev.jalmedor.eu/scada/schemas", "d", BarBackgroundDirection.FromBottom);
            Reference = reader.ReadObject<ResourceReference>("http://dev.jalmedor.eu/scada/schemas", "resRef");
        }
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/schemas", "min", Min);
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/schemas", "max", Max);
            // The default passed here equals the read fallback, so a black bar color round-trips
            // to black.
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/schemas", "bc", BarColor, ColorHelper.BlackColor);
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/schemas", "d", Direction, BarBackgroundDirection.FromBottom);
            // The reference element is emitted only for a bound bar, which is why every query
            // above checks m_Reference for null.
            if (m_Reference != null)
            {
                writer.WriteObject("http://dev.jalmedor.eu/scada/schemas", "resRef", m_Reference);
            }
        }
        #endregion
    }
}
