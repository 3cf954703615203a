/*
 * Holds the drawing area of a schema page: its size, the root Container with all controls, the
 * background image and color settings, and two alignment flags. Data point queries from Page are
 * passed straight to the root Container. Everything is serialized as attributes in the schema
 * namespace except the root control, which is written as an abstract object and read back through
 * a cast to Container.
 */
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls;
using RALROVO.SCADA.Modules.Schemas.Occurrences;
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema
{
    [SerializationGuid("56DC66BC-8A5D-440D-AD73-7A587E37B725")]
    public class ViewBox : IRalrovoSerializable
    {
        private double m_Width;
        private double m_Height;
        private bool? m_ControlVerticalAlignment;
        private bool? m_ControlHorizontalAlignment;

        // composition
        private Container m_Graphics;

        // background
        private string m_BackgroundImage;
        private bool m_BackgroundImageTransparent;
        private bool m_BackgroundImageStretch;
        private string m_BackgroundColor;

        public double Width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }
        public double Height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }
        public Container Graphics
        {
            get { return m_Graphics; }
            set { m_Graphics = value; }
        }
        public string BackgroundImage
        {
            get { return m_BackgroundImage; }
            set { m_BackgroundImage = value; }
        }
        public bool BackgroundImageTransparent
        {
            get { return m_BackgroundImageTransparent; }
            set { m_BackgroundImageTransparent = value; }
        }
        public bool BackgroundImageStretch
        {
            get { return m_BackgroundImageStretch; }
            set { m_BackgroundImageStretch = value; }
        }
        public string BackgroundColor
        {
            get { return m_BackgroundColor; }
            set { m_BackgroundColor = value; }
        }

        /// <summary>
        /// Leaves the size at zero and Graphics null until ReadFrom or the setters fill them.
        /// </summary>
        public ViewBox() {}

        public ViewBox(double width, double height) : this()
        {
            m_Width = width;
            m_Height = height;
        }
        
        public List<Tuple<Guid, string[]>> GetDpPropertyReferencesForProject(Guid projectId)
        {
            return m_Graphics.GetDpPropertyReferencesForProject(projectId);
        }

        public void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            m_Graphics.GetUsedDataPoints(result);
        }

        internal void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            m_Graphics.GetDpPropertyReferences(result);
        }

        /// <summary>
        /// Page.FillDataOccurrences calls this between setting and clearing the schema guid. The
        /// root Container receives "unknown" as the parent control name and id.
        /// </summary>
        internal void FillDataOccurrences(DataOccurrencesRoot dor)
        {
            m_Graphics.FillDataOccurrences(dor, "unknown", "unknown");
        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "viewBox"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            m_Width = reader.ReadValueAsAttribute<double>("http://dev.jalmedor.eu/scada/schemas", "w");
            m_Height = reader.ReadValueAsAttribute<double>("http://dev.jalmedor.eu/scada/schemas", "h");
            // The control is cast with as, so a stored root that is not a Container leaves
            // Graphics null.
            m_Graphics = reader.ReadAbstractObject("http://dev.jalmedor.eu/scada/schemas", "control") as Controls.Container;
            // Missing attributes fall back to an empty image name and the transparent color; bit
            // and bis have no explicit fallback.
            m_BackgroundImage = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/scada/schemas", "bi", string.Empty);
            m_BackgroundImageTransparent = reader.ReadValueAsAttribute<bool>("http://dev.jalmedor.eu/scada/schemas", "bit");
            m_BackgroundImageStretch = reader.ReadValueAsAttribute<bool>("http://dev.jalmedor.eu/scada/schemas", "bis");
            m_BackgroundColor = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/scada/schemas", "bc", ColorHelper.TransparentColor);
            // Both alignment flags are read as plain bool, so after ReadFrom the nullable fields
            // always hold a value.
            m_ControlVerticalAlignment = reader.ReadValueAsAttribute<bool>("http://dev.jalmedor.eu/scada/schemas", "controlHorizontalAlignment");
            m_ControlHorizontalAlignment = reader.ReadValueAsAttribute<bool>("http://dev.jalmedor.eu/scada/schemas", "controlVerticalAlignment");
        }

        public void WriteTo(IWriter writer)
        {
            // Attribute names and field pairings here match ReadFrom one for one, so a written
            // view box reads back into the same fields.
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "w", m_Width);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "h", m_Height);
            writer.WriteAbstractObject("http://dev.jalmedor.eu/scada/schemas", "control", m_Graphics);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "bi", m_BackgroundImage);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "bit", m_BackgroundImageTransparent);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "bis", m_BackgroundImageStretch);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "bc", m_BackgroundColor);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "controlHorizontalAlignment", m_ControlVerticalAlignment);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "controlVerticalAlignment", m_ControlHorizontalAlignment);
        }
        #endregion
    }
}
