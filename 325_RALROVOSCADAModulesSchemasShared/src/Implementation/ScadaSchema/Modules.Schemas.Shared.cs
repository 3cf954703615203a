/*
 * Defines the root view box of a schema and two controls. ViewBox carries the virtual screen size,
 * the background image and color settings and one root Container named Graphics. Its data-point
 * and occurrence queries do no work themselves and pass straight to that root, which walks the
 * control tree. BarBackground is a container that also holds a value range, a bar color, a fill
 * direction and an optional resource reference, and it adds that reference after its children's
 * results. Button is a Switch that relies entirely on its base class for state and serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema
{
    /// <summary>
    /// Predstavlja view-box. View box je izmisljen da bi se na ekranima virtualne rezolucije mogao popuniti u layoutu (obojiti ostatak...)
    /// i da bi sto je moguce vise iskoristio prostor na ekranu, a da se izgodno definisu  popus stranice.
    /// </summary>
    [SerializationGuid("56DC66BC-8A5D-440D-AD73-7A587E37B725")]
    public class ViewBox : IRalrovoSerializable
    {
        #region fields
        private double m_Width;
        private double m_Height;
        private bool? m_ControlVerticalAlignment;
        private bool? m_ControlHorizontalAlignment;
        /// <summary>
        /// Root of the control tree. It is null after the default constructor until assigned or
        /// read, and ReadFrom also leaves it null when the stored object is not a Container.
        /// </summary>
        private RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls.Container m_Graphics;
        /// <summary>
        /// Background nije iz box-a.
        /// </summary>
        private string m_BackgroundImage;
        #endregion

        #region properties
        public double Width
        {
            get
            {
                return this.m_Width;
            }
            set
            {
                this.m_Width = value;
            }
        }

        public double Height
        {
            get
            {
                return this.m_Height;
            }
            set
            {
                this.m_Height = value;
            }
        }

        public RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls.Container Graphics
        {
            get
            {
                return this.m_Graphics;
            }
            set
            {
                this.m_Graphics = value;
            }
        }


        public string BackgroundImage
        {
            get
            {
                return this.m_BackgroundImage;
            }
            set
            {
                this.m_BackgroundImage = value;
            }
        }

        private bool m_BackgroundImageTransparent;
        public bool BackgroundImageTransparent
        {
            get
            {
                return this.m_BackgroundImageTransparent;
            }
            set
            {
                this.m_BackgroundImageTransparent = value;
            }
        }

        private bool m_BackgroundImageStretch = false;
        public bool BackgroundImageStretch
        {
            get
            {
                return this.m_BackgroundImageStretch;
            }
            set
            {
                this.m_BackgroundImageStretch = value;
            }
        }

        private string m_BackgroundColor;
        public string BackgroundColor
        {
            get
            {
                return this.m_BackgroundColor;
            }
            set
            {
                this.m_BackgroundColor = value;
            }
        }
        #endregion

        #region construction       
        public ViewBox() { }
        /// <summary>
        /// Stores the size as given, with no check for zero or negative values; the root control
        /// stays null.
        /// </summary>
        public ViewBox(double width, double height)
        {
            this.m_Width = width;
            this.m_Height = height;
        }
        #endregion

        #region methods

        /// <summary>
        /// Each query in this region forwards to Graphics, so Graphics must be set first; with a
        /// null root the call throws NullReferenceException.
        /// </summary>
        public List<Tuple<Guid, string[]>> GetDpPropertyReferencesForProject(Guid projectId)
        {
            return this.m_Graphics.GetDpPropertyReferencesForProject(projectId);
        }
        public void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            this.m_Graphics.GetUsedDataPoints(result);
        }

        internal void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            this.m_Graphics.GetDpPropertyReferences(result);
        }

        internal void FillDataOccurrences(RALROVO.SCADA.Modules.Schemas.Shared.Occurrences.DataOccurrencesRoot dor)
        {
            // Starts the traversal with "unknown" as both the parent name and the parent id, so
            // these are the values the root receives as its caller's identity.
            this.m_Graphics.FillDataOccurrences(dor, "unknown", "unknown");
        }
        #endregion

        // SERIALIZATION //

        #region properties
        public string DefaultName
        {
            get { return "viewBox"; }
        }
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }
        #endregion

        #region methods
        /// <summary>
        /// Absent attributes fall back to 0 for the size, an empty string for the image, false for
        /// both image flags and ColorHelper.TransparentColor for the background color. Any
        /// Container subclass can be read as the root, and anything else becomes null.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            this.m_Width = reader.ReadValueAsAttribute<double>(SchemaConstants.NS, SchemaConstants.AttributeNames.Width, 0);
            this.m_Height = reader.ReadValueAsAttribute<double>(SchemaConstants.NS, SchemaConstants.AttributeNames.Height, 0);
            this.m_Graphics = reader.ReadAbstractObject(SchemaConstants.NS, SchemaConstants.AttributeNames.Control) as RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls.Container;
            this.m_BackgroundImage = reader.ReadValueAsAttribute<string>(SchemaConstants.NS, SchemaConstants.AttributeNames.BackgroundImage, string.Empty);
            
            this.m_BackgroundImageTransparent = reader.ReadValueAsAttribute<bool>(SchemaConstants.NS, SchemaConstants.AttributeNames.BackgroundImageTranparent, false);
            this.m_BackgroundImageStretch = reader.ReadValueAsAttribute<bool>(SchemaConstants.NS, SchemaConstants.AttributeNames.BackgroundImageStretch, false);

            this.m_BackgroundColor = reader.ReadValueAsAttribute<string>(SchemaConstants.NS, SchemaConstants.AttributeNames.BackgroundColor, RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls.ColorHelper.TransparentColor);

            this.m_ControlVerticalAlignment = reader.ReadValueAsAttribute<bool>(SchemaConstants.NS, SchemaConstants.AttributeNames.ControlHorizontalAlignment, false);
            this.m_ControlHorizontalAlignment = reader.ReadValueAsAttribute<bool>(SchemaConstants.NS, SchemaConstants.AttributeNames.ControlVerticalAlignment, false);

        }

        /// <summary>
        /// Passes every field to the writer with no null checks, including Graphics and
        /// BackgroundImage, under the same attribute names that ReadFrom looks for.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.Width, this.m_Width);
            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.Height, this.m_Height);
            writer.WriteAbstractObject(SchemaConstants.NS, SchemaConstants.AttributeNames.Control, this.m_Graphics);
            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.BackgroundImage, this.m_BackgroundImage);
            
            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.BackgroundImageTranparent, this.m_BackgroundImageTransparent);
            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.BackgroundImageStretch, this.m_BackgroundImageStretch);

            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.BackgroundColor, this.m_BackgroundColor);

            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.ControlHorizontalAlignment, this.m_ControlVerticalAlignment);
            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.ControlVerticalAlignment, this.m_ControlHorizontalAlignment);
        }
        #endregion
    }

}

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("86CF4ECE-945D-4A01-A3DF-26356441C8BF")]
    public class BarBackground : Container
    {
        private double m_Min;
        private double m_Max;
        /// <summary>
        /// Optional; when it is null, the control reports no data point of its own and writes no
        /// reference element.
        /// </summary>
        private ResourceReference m_Reference;
        private string m_BarColor;
        private BarBackgroundDirection m_Direction;

        public double Min
        {
            get
            {
                return this.m_Min;
            }
            set
            {
                this.m_Min = value;
            }
        }

        public double Max
        {
            get
            {
                return this.m_Max;
            }
            set
            {
                this.m_Max = value;
            }
        }

        public ResourceReference Reference
        {
            get
            {
                return this.m_Reference;
            }
            set
            {
                this.m_Reference = value;
            }
        }

        public string BarColor
        {
            get
            {
                return this.m_BarColor;
            }
            set
            {
                this.m_BarColor = value;
            }
        }

        public BarBackgroundDirection Direction
        {
            get
            {
                return this.m_Direction;
            }
            set
            {
                this.m_Direction = value;
            }
        }

        /// <summary>
        /// Defaults to the range 0 to 1 and a black bar filling from the bottom.
        /// </summary>
        public BarBackground() : this(0, 1, ColorHelper.BlackColor, BarBackgroundDirection.FromBottom) { }
        public BarBackground(double min, double max, string barColor, BarBackgroundDirection direction)
        {
            this.Min = min;
            this.Max = max;
            this.BarColor = barColor;
            this.Direction = direction;
        }

        /// <summary>
        /// The base call collects the children's data points first, then this control's own
        /// referenced project and data point are added after them.
        /// </summary>
        public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            base.GetUsedDataPoints(result);
            if (this.m_Reference != null)
            {
                result.AddUsedDp(this.m_Reference.GetReferencedProjectId(), this.m_Reference.GetReferencedDpId());
            }
        }

        /// <summary>
        /// Keeps the same order as GetUsedDataPoints, but this control's own entry also carries the
        /// referenced property name.
        /// </summary>
        internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            base.GetDpPropertyReferences(result);
            if (this.m_Reference != null)
            {
                result.AddUsedDpProperty(this.m_Reference.GetReferencedProjectId(), this.m_Reference.GetReferencedDpId(), this.m_Reference.GetReferencedPropertyName());
            }
        }

        /// <summary>
        /// Without parent names, the occurrence is recorded under this control's own Name and Id.
        /// </summary>
        public override void FillDataOccurrences(RALROVO.SCADA.Modules.Schemas.Shared.Occurrences.DataOccurrencesRoot dor)
        {
            base.FillDataOccurrences(dor);
            if (this.m_Reference != null)
            {
                dor.AddDataOccurrence(this.m_Reference.GetReferencedProjectId(), this.m_Reference.GetReferencedDpId(), RALROVO.SCADA.Modules.Schemas.Shared.Occurrences.OccurrenceDataType.DataPoint, this.Name, this.Id);
            }
        }

        /// <summary>
        /// Strings are passed by value, so any change the base's SetControlIds makes stays inside
        /// the base call. The occurrence here is recorded under the parent name and id this method
        /// received, not under this control's own.
        /// </summary>
        public override void FillDataOccurrences(RALROVO.SCADA.Modules.Schemas.Shared.Occurrences.DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {
            base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
            if (this.m_Reference != null)
            {
                dor.AddDataOccurrence(this.m_Reference.GetReferencedProjectId(), this.m_Reference.GetReferencedDpId(), RALROVO.SCADA.Modules.Schemas.Shared.Occurrences.OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
            }
        }

        public override string DefaultName
        {
            get { return "barBackground"; }
        }

        /// <summary>
        /// Container reading runs first, then the bar settings. A missing Min or Max reads as 0, so
        /// an absent Max yields 0 rather than the constructor's 1. A missing color or direction
        /// falls back to black and FromBottom, and Reference may come back null when its element is
        /// absent.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            this.Min = reader.ReadValueAsElement<double>(SchemaConstants.NS, SchemaConstants.ElementNames.Min, 0);
            this.Max = reader.ReadValueAsElement<double>(SchemaConstants.NS, SchemaConstants.ElementNames.Max, 0);
            this.BarColor = reader.ReadValueAsElement<string>(SchemaConstants.NS, SchemaConstants.ElementNames.BarColor, ColorHelper.BlackColor);
            this.Direction = reader.ReadValueAsElement<BarBackgroundDirection>(SchemaConstants.NS, SchemaConstants.ElementNames.Direction, BarBackgroundDirection.FromBottom);
            this.Reference = reader.ReadObject<ResourceReference>(SchemaConstants.NS, SchemaConstants.ElementNames.DpResourceReference);
        }

        /// <summary>
        /// Each value is passed to the writer with the same default that ReadFrom falls back to,
        /// and the reference element is written only when a reference is set.
        /// </summary>
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsElement(SchemaConstants.NS, SchemaConstants.ElementNames.Min, this.Min, 0);
            writer.WriteValueAsElement(SchemaConstants.NS, SchemaConstants.ElementNames.Max, this.Max, 0);
            writer.WriteValueAsElement(SchemaConstants.NS, SchemaConstants.ElementNames.BarColor, this.BarColor, ColorHelper.BlackColor);
            writer.WriteValueAsElement(SchemaConstants.NS, SchemaConstants.ElementNames.Direction, this.Direction, BarBackgroundDirection.FromBottom);
            if (this.m_Reference != null)
            {
                writer.WriteObject(SchemaConstants.NS, SchemaConstants.ElementNames.DpResourceReference, this.m_Reference);
            }
        }
    }
}

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    /// <summary>
    /// Shares ButtonGadgetId as its default name with Button_Obsolete; the two differ in
    /// serialization id and in Button_Obsolete's legacy fields.
    /// </summary>
    [SerializationGuid("7B8E3BB6-6831-4223-BE5D-85837F4A7902")]
    public class Button : Switch
    {
        public Button()
        {

        }
        public override string DefaultName
        {
            get { return ButtonGadgetId; }
        }

        /// <summary>
        /// Both overrides only forward to Switch, so a Button stores exactly what its base stores,
        /// while Button_Obsolete adds its legacy elements after that.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
        }
    }
}
