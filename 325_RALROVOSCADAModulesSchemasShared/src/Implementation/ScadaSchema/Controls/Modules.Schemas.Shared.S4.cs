/*
 * Holds the layout and style settings shared by controls as a struct of nullable fields, where
 * null means the value was not given. ReadFrom and WriteTo move each field to and from an
 * attribute in the schema namespace, in matching order, so a new field has to be added to both
 * and, if it should survive copying, to Clone. Equality and hashing look only at position and
 * size. Clone copies a subset of the fields and then lets the caller adjust the copy before it is
 * returned.
 */
using System;
using System.Xml.Serialization;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    /// <summary>
    /// Utility common predstavlja skup zajednickih svojstava za sve kontrole
    /// </summary>
    [SerializationGuid("09235BFF-1959-49D4-AEE3-5BB28460D502")]
    public struct CommonProperties : IRalrovoSerializable
    {
        /// <summary>
        /// EMPTY.
        /// </summary>
        public static readonly CommonProperties Empty = new CommonProperties();

     
        #region fields

        /// <summary>
        /// Position and size; these five are the only fields that == and GetHashCode consider.
        /// </summary>
        public Nullable<double> X;

        public Nullable<double> Y;

        public Nullable<double> Z;

        public Nullable<double> Width;

        public Nullable<double> Height;

        public Nullable<BorderStyle> BorderStyle;
      
        public string ForegroundColor;

        public string BackgroundColor;

        public string FontFamily;

        public Nullable<int> FontSize;

        public Nullable<FontStyle> FontStyle;

        public Nullable<bool> Visible;

        /// <summary>
        /// Read and written like the other flags but not copied by Clone; Button_Obsolete sets it
        /// through Clone's callback when its obsolete invisible flag is true.
        /// </summary>
        [Obsolete("Use background color's alpha channel")]
        public Nullable<bool> Transparent;

        public Nullable<bool> ControlVerticalAlignment;

        public Nullable<bool> ControlHorizontalAlignment;
        
        #endregion

        #region properties
        public string DefaultName
        {
            get { return "common"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }
        #endregion

        #region methods
        /// <summary>
        /// Every read passes null as the fallback, so an absent attribute can leave its field null;
        /// the three string values pass through StringHelper.InternSafe before being stored.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            this.X = reader.ReadValueAsAttribute<double>(SchemaConstants.NS, SchemaConstants.AttributeNames.X, null);
            this.Y = reader.ReadValueAsAttribute<double>(SchemaConstants.NS, SchemaConstants.AttributeNames.Y, null);
            this.Z = reader.ReadValueAsAttribute<double>(SchemaConstants.NS, SchemaConstants.AttributeNames.Z, null);
            this.Width = reader.ReadValueAsAttribute<double>(SchemaConstants.NS, SchemaConstants.AttributeNames.Width, null);
            this.Height = reader.ReadValueAsAttribute<double>(SchemaConstants.NS, SchemaConstants.AttributeNames.Height, null);

            this.BorderStyle = reader.ReadValueAsAttribute<RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls.BorderStyle>(SchemaConstants.NS, SchemaConstants.AttributeNames.BorderStyle, null);

            this.ForegroundColor = StringHelper.InternSafe(reader.ReadValueAsAttribute<string>(SchemaConstants.NS, SchemaConstants.AttributeNames.ForeColor, null));
            this.BackgroundColor = StringHelper.InternSafe(reader.ReadValueAsAttribute<string>(SchemaConstants.NS, SchemaConstants.AttributeNames.BackColor, null));
            
            this.FontFamily = StringHelper.InternSafe(reader.ReadValueAsAttribute<string>(SchemaConstants.NS, SchemaConstants.AttributeNames.FontFamily, null));

            this.FontSize = reader.ReadValueAsAttribute<int>(SchemaConstants.NS, SchemaConstants.AttributeNames.FontSize, null);
            this.FontStyle = reader.ReadValueAsAttribute<RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls.FontStyle>(SchemaConstants.NS, SchemaConstants.AttributeNames.FontStyle, null);

            this.Visible = reader.ReadValueAsAttribute<bool>(SchemaConstants.NS, SchemaConstants.AttributeNames.Visible, null);
            this.Transparent = reader.ReadValueAsAttribute<bool>(SchemaConstants.NS, SchemaConstants.AttributeNames.Transparent, null);

            this.ControlHorizontalAlignment = reader.ReadValueAsAttribute<bool>(SchemaConstants.NS, SchemaConstants.AttributeNames.ControlHorizontalAlignment, null);
            this.ControlVerticalAlignment = reader.ReadValueAsAttribute<bool>(SchemaConstants.NS, SchemaConstants.AttributeNames.ControlVerticalAlignment, null);
        }

        public void WriteTo(IWriter writer)
        {

            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.X, this.X);
            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.Y, this.Y);
            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.Z, this.Z);
            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.Width, this.Width);
            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.Height, this.Height);

            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.BorderStyle, this.BorderStyle);

            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.ForeColor, this.ForegroundColor);
            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.BackColor, this.BackgroundColor);

            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.FontFamily, this.FontFamily);
            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.FontSize, this.FontSize);
            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.FontStyle, this.FontStyle);

            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.Visible, this.Visible);
            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.Transparent, this.Transparent);
            
            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.ControlHorizontalAlignment, this.ControlHorizontalAlignment);
            writer.WriteValueAsAttribute(SchemaConstants.NS, SchemaConstants.AttributeNames.ControlVerticalAlignment, this.ControlVerticalAlignment);
        }

        public static bool operator !=(CommonProperties x, CommonProperties y)
        {
            return !(x == y);
        }
        /// <summary>
        /// Compares only X, Y, Z, Width and Height with lifted nullable equality, where two nulls
        /// match and null never matches a number; two values that differ only in colors, fonts or
        /// flags count as equal.
        /// </summary>
        public static bool operator ==(CommonProperties x, CommonProperties y)
        {
            return x.X == y.X &&
                x.Y == y.Y &&
                x.Z == y.Z &&
                x.Width == y.Width &&
                x.Height == y.Height;
        }

        /// <summary>
        /// A boxed value of any other type, or null, gives false; otherwise this defers to the ==
        /// operator.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is CommonProperties && (CommonProperties)obj == (this);
        }

        /// <summary>
        /// Adding the five nullable doubles gives null when any of them is null, and a null
        /// Nullable hashes to 0, so any value with a missing coordinate or size hashes to 0. Values
        /// equal under == have equal sums, which keeps the hash consistent with equality.
        /// </summary>
        public override int GetHashCode()
        {
            return (X + Y + Z + Width + Height).GetHashCode();
        }

        /// <summary>
        /// Because this is a struct, the callback receives a copy and must return it for its
        /// changes to count, as in "return props"; its result replaces the clone.
        /// </summary>
        public CommonProperties Clone(Func<CommonProperties, CommonProperties> modifyProps = null)
        {
            // Transparent and the two alignment flags are not copied here, so they are null in the
            // clone unless modifyProps sets them.
            CommonProperties cp = new CommonProperties
            {
                X = this.X,
                Y = this.Y,
                Z = this.Z,
                Width = this.Width,
                Height = this.Height,
                BorderStyle = this.BorderStyle,
                ForegroundColor = this.ForegroundColor,
                BackgroundColor = this.BackgroundColor,
                FontFamily = this.FontFamily,
                FontSize = this.FontSize,
                FontStyle = this.FontStyle,
                Visible = this.Visible
            };
            if (modifyProps != null) cp = modifyProps.Invoke(cp);
            return cp;
        }        

        #endregion
    }
}
