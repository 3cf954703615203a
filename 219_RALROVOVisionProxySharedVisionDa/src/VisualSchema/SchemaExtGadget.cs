using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema
{

    /// <summary>
    /// Trieda reprezentujuca vlastnosti gadgetu externa hodnota ESTAV.
    /// </summary>
    [SerializationGuid("042FADCB-2BA7-4446-8E84-4896B6547A01")]
    public class SchemaExtGadget : SchemaGadget
    {
        /// <summary>
        /// Must stay equal to the namespace used by the nested graph and eqt objects and by the
        /// button gadget, since they share one stored description.
        /// </summary>
        private const string Namespace = "http://dev.vendor.example/vision-proxy";

        #region Constructors

        /// <summary>
        /// Defaultny konstruktor.
        /// </summary>
        public SchemaExtGadget()
        {

        }// SchemaExtGadget

        #endregion

        #region Properties

        /// <summary>
        /// Vlastnosti gadgetu.
        /// </summary>
        private ExtGadgetData m_ExtGadgetData;
        public ExtGadgetData Data => m_ExtGadgetData;

        #endregion

        #region IRalrovoSerializable Members

        /// <summary>
        /// Only the nested object matching Kind is read; the other one keeps its default value, for
        /// example a default struct or null.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // A missing type attribute yields Other, in which case neither nested object is read.
            this.m_ExtGadgetData.Kind = reader.ReadValueAsAttribute(Namespace, "type", ExtGadgetKind.Other);
            this.m_ExtGadgetData.Template = reader.ReadValueAsAttribute(Namespace, "template", "");
            if (this.m_ExtGadgetData.Kind == ExtGadgetKind.Graph)
            {
                this.m_ExtGadgetData.Graph = reader.ReadObject<SchemaExtGadgetGraph>(Namespace, "graph");
            }
            if (this.m_ExtGadgetData.Kind == ExtGadgetKind.Eqt)
            {
                this.m_ExtGadgetData.Eqt = reader.ReadObject<SchemaExtGadgetEqt>(Namespace, "eqt");
            }
        }

        /// <summary>
        /// Mirrors ReadFrom: the nested object is written only for its matching Kind, so data in
        /// the non-matching field is dropped on save.
        /// </summary>
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            // Kind is written before the nested object because ReadFrom needs it first to decide
            // which nested element to read.
            writer.WriteValueAsAttribute(Namespace, "type", this.m_ExtGadgetData.Kind);
            writer.WriteValueAsAttribute(Namespace, "template", this.m_ExtGadgetData.Template);
            if (this.m_ExtGadgetData.Kind == ExtGadgetKind.Graph)
            {
                writer.WriteObject(Namespace, "graph", this.m_ExtGadgetData.Graph);
            }
            if (this.m_ExtGadgetData.Kind == ExtGadgetKind.Eqt)
            {
                writer.WriteObject(Namespace, "eqt", this.m_ExtGadgetData.Eqt);
            }
        }

        #endregion

        #region ExtGadgetKind

        /// <summary>
        /// Vyctovy typ urcujuci typ externeho gadgetu.
        /// </summary>
        public enum ExtGadgetKind
        {
            /// <summary>
            /// Grafy nastaveni.
            /// </summary>
            Eqt,

            /// <summary>
            /// Grafy průběhu.
            /// </summary>
            Graph,

            /// <summary>
            /// Inny externy gadget. 
            /// </summary>
            Other
        }

        #endregion

        #region ExtGadgetData

        /// <summary>
        /// Value type exposed by copy through Data; Graph and Eqt are meaningful only when Kind
        /// selects them.
        /// </summary>
        public struct ExtGadgetData
        {
            /// <summary>
            /// Typ externeho gadgetu.
            /// </summary>
            public ExtGadgetKind Kind;

            /// <summary>
            /// Nazov externeho templatu.
            /// </summary>
            public string Template;

            /// <summary>
            /// Data pre externy gadget grafu.
            /// </summary>
            public SchemaExtGadgetGraph Graph;

            /// <summary>
            /// Data pre externy s hodnotami ESTAV.
            /// </summary>
            public SchemaExtGadgetEqt Eqt;
        }

        #endregion
    }
}
