/*
 * Holds the settings for the Eqt kind of external gadget: axis limits, four colours, four
 * Equip/Group/Number triples, and a list of lines, each holding its own points. It is a struct
 * that serialises itself through IRalrovoSerializable. ReadFrom overwrites the fields of the
 * instance it is called on, and WriteTo writes the same keys back. Colours travel as strings
 * through SchemaGadget's converters, and the nested lines are handled by SchemaExtGadgetEqtLine.
 */
using System.Collections.Generic;
using System.Drawing;

using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema
{
    /// <summary>
    /// TypeId is looked up from this attribute, so changing the GUID changes the type identity
    /// reported for every instance.
    /// </summary>
    [SerializationGuid("FBED19AB-9189-4A28-8026-853B9704D9E9")]
    public struct SchemaExtGadgetEqt : IRalrovoSerializable
    {
        /// <summary>
        /// This is the same namespace string as in the other schema types, and all keys below are
        /// qualified by it.
        /// </summary>
        private const string Namespace = "http://dev.vendor.example/vision-proxy";

        /// <summary>
        /// Minimalna hodnota grafu na ose X.
        /// </summary>
        public int MinX;

        /// <summary>
        /// Minimalna hodnota grafu na ose Y.
        /// </summary>
        public int MinY;

        /// <summary>
        /// Maximalna hodnota grafu na ose X.
        /// </summary>
        public int MaxX;

        /// <summary>
        /// Maximalna hodnota grafu na ose Y.
        /// </summary>
        public int MaxY;

        /// <summary>
        /// Farba pozadia grafu.
        /// </summary>
        public Color BackgroundColor;
        /// <summary>
        /// Farba mriežky grafu.
        /// </summary>
        public Color GridColor;

        /// <summary>
        /// Farba vyznacneni nuly grafu.
        /// </summary>
        public Color ZeroGridColor;

        /// <summary>
        /// Farba informácií grafu.
        /// </summary>
        public Color LegendColor;

        /// <summary>
        /// Meracie ciary venkovnej teploty.
        /// </summary>
        public uint CurrOutsideEquip;
        /// <summary>
        /// CurrOutsideGroup and CurrOutsideNumber complete the triple begun by CurrOutsideEquip,
        /// and the three are read and written side by side.
        /// </summary>
        public uint CurrOutsideGroup;
        public uint CurrOutsideNumber;

        // Vystupna hodnota grafu.
        public uint CurrOutputEquip;
       public uint CurrOutputGroup;
       public uint CurrOutputNumber;

        // Maximalna hodnota vystupne.
       public uint OutMaxEquip;
       /// <summary>
       /// OutMaxGroup and OutMaxNumber finish the triple that addresses the maximum output value.
       /// The OutMin fields below follow the same pattern.
       /// </summary>
       public uint OutMaxGroup;
       public uint OutMaxNumber;

        // Minimalna hodnota vystupne.
        public uint OutMinEquip;
      public uint OutMinGroup;
      public uint OutMinNumber;
        /// <summary>
        /// Kolekcia bodov grafu.
        /// </summary>
        public List<SchemaExtGadgetEqtLine> Lines;

 
        #region IRalrovoSerializable Members

        /// <summary>
        /// Matches the "eqt" name that SchemaExtGadget passes to ReadObject and WriteObject when
        /// the gadget kind is Eqt.
        /// </summary>
        public string DefaultName => @"eqt";

        public void ReadFrom(IReader reader)
        {
            // The axis keys are lowerCamel, but the triple keys below are PascalCase. WriteTo must
            // match each key exactly, including case.
            this.MinX = reader.ReadValueAsAttribute(Namespace, @"minX", 0);
            this.MaxX = reader.ReadValueAsAttribute(Namespace, @"maxX", 0);
            this.MinY = reader.ReadValueAsAttribute(Namespace, @"minY", 0);
            this.MaxY = reader.ReadValueAsAttribute(Namespace, @"maxY", 0);

            // Each colour is stored as text and converted by SchemaGadget.StringToColor, with an
            // empty string as the default given to the reader.
            this.BackgroundColor = SchemaGadget.StringToColor(reader.ReadValueAsAttribute(Namespace, @"backgroundColor", ""));
            this.GridColor = SchemaGadget.StringToColor(reader.ReadValueAsAttribute(Namespace, @"gridColor", ""));
            this.ZeroGridColor = SchemaGadget.StringToColor(reader.ReadValueAsAttribute(Namespace, @"zeroGridColor", ""));
            this.LegendColor = SchemaGadget.StringToColor(reader.ReadValueAsAttribute(Namespace, @"legendColor", ""));

            this.CurrOutsideEquip = reader.ReadValueAsAttribute(Namespace, @"CurrOutsideEquip", (uint)0);
            this.CurrOutsideGroup = reader.ReadValueAsAttribute(Namespace, @"CurrOutsideGroup", (uint)0);
            this.CurrOutsideNumber = reader.ReadValueAsAttribute(Namespace, @"CurrOutsideNumber", (uint)0);

            this.CurrOutputEquip = reader.ReadValueAsAttribute(Namespace, @"CurrOutputEquip", (uint)0);
            this.CurrOutputGroup = reader.ReadValueAsAttribute(Namespace, @"CurrOutputGroup", (uint)0);
            this.CurrOutputNumber = reader.ReadValueAsAttribute(Namespace, @"CurrOutputNumber", (uint)0);

            this.OutMaxEquip = reader.ReadValueAsAttribute(Namespace, @"OutMaxEquip", (uint)0);
            this.OutMaxGroup = reader.ReadValueAsAttribute(Namespace, @"OutMaxGroup", (uint)0);
            this.OutMaxNumber = reader.ReadValueAsAttribute(Namespace, @"OutMaxNumber", (uint)0);

            this.OutMinEquip = reader.ReadValueAsAttribute(Namespace, @"OutMinEquip", (uint)0);
            this.OutMinGroup = reader.ReadValueAsAttribute(Namespace, @"OutMinGroup", (uint)0);
           this.OutMinNumber = reader.ReadValueAsAttribute(Namespace, @"OutMinNumber", (uint)0);


            // The reader's result is copied into a new List, so this struct owns its own
            // collection. The (object[])null argument is the default passed for the lines entry.
            this.Lines = new List<SchemaExtGadgetEqtLine>(reader.ReadListOfObjects<SchemaExtGadgetEqtLine>(Namespace, @"lines", (object[])null));
        }

        /// <summary>
        /// Calling GetType on a struct boxes it and yields SchemaExtGadgetEqt, whose GUID comes
        /// from the attribute above.
        /// </summary>
        public System.Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(Namespace, @"minX", this.MinX);
            writer.WriteValueAsAttribute(Namespace, @"maxX", this.MaxX);
            writer.WriteValueAsAttribute(Namespace, @"minY", this.MinY);
            writer.WriteValueAsAttribute(Namespace, @"maxY", this.MaxY);

            // Colours are written with ColorToRgbString, the counterpart of the StringToColor
            // calls in ReadFrom.
            writer.WriteValueAsAttribute(Namespace, @"backgroundColor", SchemaGadget.ColorToRgbString(this.BackgroundColor));
            writer.WriteValueAsAttribute(Namespace, @"gridColor", SchemaGadget.ColorToRgbString(this.GridColor));
            writer.WriteValueAsAttribute(Namespace, @"zeroGridColor", SchemaGadget.ColorToRgbString(this.ZeroGridColor));
            writer.WriteValueAsAttribute(Namespace, @"legendColor", SchemaGadget.ColorToRgbString(this.LegendColor));

            writer.WriteValueAsAttribute(Namespace, @"CurrOutsideEquip", this.CurrOutsideEquip);
            writer.WriteValueAsAttribute(Namespace, @"CurrOutsideGroup", this.CurrOutsideGroup);
            writer.WriteValueAsAttribute(Namespace, @"CurrOutsideNumber", this.CurrOutsideNumber);

            writer.WriteValueAsAttribute(Namespace, @"CurrOutputEquip", this.CurrOutputEquip);
            writer.WriteValueAsAttribute(Namespace, @"CurrOutputGroup", this.CurrOutputGroup);
            writer.WriteValueAsAttribute(Namespace, @"CurrOutputNumber", this.CurrOutputNumber);

            writer.WriteValueAsAttribute(Namespace, @"OutMaxEquip", this.OutMaxEquip);
            writer.WriteValueAsAttribute(Namespace, @"OutMaxGroup", this.OutMaxGroup);
            writer.WriteValueAsAttribute(Namespace, @"OutMaxNumber", this.OutMaxNumber);

            writer.WriteValueAsAttribute(Namespace, @"OutMinEquip", this.OutMinEquip);
            writer.WriteValueAsAttribute(Namespace, @"OutMinGroup", this.OutMinGroup);
            writer.WriteValueAsAttribute(Namespace, @"OutMinNumber", this.OutMinNumber);

            // Lines are written only when the list is non-null and has at least one entry, so an
            // empty list and null both leave the lines entry out. SchemaExtGadgetEqtLine, by
            // contrast, writes its points list unconditionally.
            if (this.Lines != null && this.Lines.Count > 0)
            {
                writer.WriteListOfObjects<SchemaExtGadgetEqtLine>(Namespace, @"lines", this.Lines);
            }
        }

        #endregion IRalrovoSerializable Members
    }
}
