/*
 * Holds display settings as a struct: a template name, flags, a time length, a background colour,
 * a parameter block and a list of line entries. It serializes itself through the reader and writer
 * interfaces. ReadFrom reads every attribute with a default, then the "qh" child object and the
 * "lines" list. WriteTo writes the attributes on every call, but writes the "qh" child only when
 * ShowQH is set and the lines only when there is at least one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
    namespace VisualSchema
    {
        /// <summary>
        /// TypeId returns the Guid this attribute supplies for the struct.
        /// </summary>
        [SerializationGuidAttribute("9D4A9A54-9E4B-4075-A2CF-3C2049980EE9")]
        public struct SchemaExtGadgetGraph : IRalrovoSerializable
        {
            #region fields

            public String Template;
            public bool ShowQH;
            public UInt64 TimeLength;
            public bool AutoScale;
            public bool ShowLegend;
            public Color BackgroundColor;
            public SchemaExtGadgetGraphQhParams QhParams;
            /// <summary>
            /// Null on a default-constructed struct; WriteTo copes with that by writing no list.
            /// </summary>
            public List<SchemaExtGadgetGraphLine> Lines;
            #endregion

            #region IRalrovoSerializable Members

            public string DefaultName
            {
                get { return "graph"; }
            }

            public void ReadFrom(IReader reader)
            {
                Template = reader.ReadValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "template", "");
                ShowQH = reader.ReadValueAsAttribute<Boolean>("http://dev.jalmedor.eu/vision-proxy", "showQh", false);
                ShowLegend = reader.ReadValueAsAttribute<Boolean>("http://dev.jalmedor.eu/vision-proxy", "showLegend", false);
                TimeLength = reader.ReadValueAsAttribute<UInt64>("http://dev.jalmedor.eu/vision-proxy", "timeLength", 0);
                // AutoScale is the only attribute here that defaults to true when missing.
                AutoScale = reader.ReadValueAsAttribute<Boolean>("http://dev.jalmedor.eu/vision-proxy", "autoScale", true);
                // A missing colour reads as "", which StringToColor turns into Color.Empty.
                // WriteTo then emits "000000" for it, so a second read gives opaque black.
                BackgroundColor = SchemaGadget.StringToColor(reader.ReadValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "backgroundColor", ""));

                QhParams = reader.ReadObject<SchemaExtGadgetGraphQhParams>("http://dev.jalmedor.eu/vision-proxy", "qh");

                // Copied into a new List, so later edits to Lines do not touch the collection the
                // reader returned.
                Lines = new List<SchemaExtGadgetGraphLine>(reader.ReadListOfObjects<SchemaExtGadgetGraphLine>("http://dev.jalmedor.eu/vision-proxy", "lines"));
            }

            public Guid TypeId
            {
                get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
            }

            public void WriteTo(IWriter writer)
            {
                writer.WriteValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "template", Template);
                writer.WriteValueAsAttribute<Boolean>("http://dev.jalmedor.eu/vision-proxy", "showQh", ShowQH);
                writer.WriteValueAsAttribute<Boolean>("http://dev.jalmedor.eu/vision-proxy", "showLegend", ShowLegend);
                writer.WriteValueAsAttribute<UInt64>("http://dev.jalmedor.eu/vision-proxy", "timeLength", TimeLength);
                writer.WriteValueAsAttribute<Boolean>("http://dev.jalmedor.eu/vision-proxy", "autoScale", AutoScale);
                writer.WriteValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "backgroundColor", SchemaGadget.ColorToRgbString(BackgroundColor));

                // The parameter block is written only when ShowQH is true, so a struct saved with
                // ShowQH false does not save its QhParams values.
                if (ShowQH)
                {
                    writer.WriteObject("http://dev.jalmedor.eu/vision-proxy", "qh", QhParams);
                }

                if (Lines != null && Lines.Count > 0)
                {
                    writer.WriteListOfObjects<SchemaExtGadgetGraphLine>("http://dev.jalmedor.eu/vision-proxy", "lines", Lines);
                }
            }

            #endregion
        }
    }
}
