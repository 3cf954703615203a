/*
 * Holds one schema's settings (name, identity, size, background options, its gadgets and allowed
 * user names) and moves them to and from the shared reader and writer interfaces. ReadFrom fills
 * every field from attributes that each have a default. It creates a fresh Guid when none is
 * stored, rebuilds the gadget list from polymorphic child objects and refills the user list in
 * place. WriteTo emits the same attributes, but writes gadgets only when the writer's
 * serialization parameters carry the flag named by SerializeSchemaGadgets_SerParamKey. The
 * background colour goes through SchemaGadget's static colour helpers, so only its red, green and
 * blue parts are stored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
    namespace VisualSchema
    {
        public class Schema : IRalrovoSerializable
        {
            /// <summary>
            /// Key that WriteTo looks up in the writer's SerializationParameters. When the key is
            /// absent or false, or the writer has no parameters at all, the gadget list is left out
            /// of the output.
            /// </summary>
            public const String SerializeSchemaGadgets_SerParamKey = "SerializeSchemaGadgets";

            #region fields
            private String m_Name;
            private Guid m_Guid;
            private Int32 m_Id;
            private Int32 m_Width;
            private Int32 m_Height;
            private String m_BackgroundImage;
            private Boolean m_BackgroundImageShow;
            private Boolean m_BackgroundImageStretch;
            private Boolean m_BackgroundImageTransparent;
            private Color m_BackgroundColor;
            /// <summary>
            /// ReadFrom fills this with only those read elements that are SchemaGadget instances,
            /// and it replaces this list object rather than clearing it.
            /// </summary>
            private List<SchemaGadget> m_Gadgets;
            /// <summary>
            /// ReadFrom clears and refills this in place, so the instance returned by AllowedUsers
            /// stays the same across reads.
            /// </summary>
            private List<String> m_AllowedUsers;
            #endregion

            #region properties

            public String Name
            {
                get { return this.m_Name; }
                set { this.m_Name = value; }
            }

            public Guid GUID
            {
                get { return this.m_Guid; }
                set { this.m_Guid = value; }
            }

            public Int32 Id
            {
                get { return this.m_Id; }
                set { this.m_Id = value; }
            }

            public Int32 Width
            {
                get { return this.m_Width; }
                set { this.m_Width = value; }
            }

            public Int32 Height
            {
                get { return this.m_Height; }
                set { this.m_Height = value; }
            }

            public String BackgroundImage
            {
                get { return this.m_BackgroundImage; }
                set { this.m_BackgroundImage = value; }
            }

            public Boolean BackgroundImageShow
            {
                get { return this.m_BackgroundImageShow; }
                set { this.m_BackgroundImageShow = value; }
            }

            public Boolean BackgroundImageStretch
            {
                get { return this.m_BackgroundImageStretch; }
                set { this.m_BackgroundImageStretch = value; }
            }

            public Boolean BackgroundImageTransparent
            {
                get { return this.m_BackgroundImageTransparent; }
                set { this.m_BackgroundImageTransparent = value; }
            }

            public Color BackgroundColor
            {
                get { return this.m_BackgroundColor; }
                set { this.m_BackgroundColor = value; }
            }

            /// <summary>
            /// Getter only: callers change the contents, not the list itself. After ReadFrom this
            /// returns a new list, so a reference taken earlier no longer reflects the schema.
            /// </summary>
            public List<SchemaGadget> Gadgets
            {
                get { return this.m_Gadgets; }
            }

            public List<String> AllowedUsers
            {
                get { return this.m_AllowedUsers; }
            }
            #endregion

            #region methods
            /// <summary>
            /// Both lists start empty rather than null; the Clear call on the user list in ReadFrom
            /// depends on that.
            /// </summary>
            public Schema()
            {
                this.m_Gadgets = new List<SchemaGadget>();
                this.m_AllowedUsers = new List<string>();
            }
            #endregion

            #region ProxyConfigSerializable members

            public string DefaultName
            {
                get { return "schema"; }
            }

            /// <summary>
            /// Resolved from the runtime type, so a derived type reports the id found for its own
            /// type rather than for Schema.
            /// </summary>
            public Guid TypeId
            {
                get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
            }

            public void ReadFrom(IReader reader)
            {
                // A missing attribute yields an empty name, Guid.Empty, 0 or false rather than an
                // error. A missing colour becomes "000000", which StringToColor reads as opaque
                // black.
                m_Name = reader.ReadValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "name", "");
                m_Guid = reader.ReadValueAsAttribute<Guid>("http://dev.jalmedor.eu/vision-proxy", "guid", Guid.Empty);
                m_Id = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "id", 0);

                m_Width = reader.ReadValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "width", 0);
                m_Height = reader.ReadValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "height", 0);

                m_BackgroundColor = SchemaGadget.StringToColor(reader.ReadValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "backgroundColor", "000000"));
                m_BackgroundImage = reader.ReadValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "backgroundImage", "");
                m_BackgroundImageShow = reader.ReadValueAsAttribute<Boolean>("http://dev.jalmedor.eu/vision-proxy", "backgroundImageShow", false);
                m_BackgroundImageStretch = reader.ReadValueAsAttribute<Boolean>("http://dev.jalmedor.eu/vision-proxy", "backgroundImageStretch", false);
                m_BackgroundImageTransparent = reader.ReadValueAsAttribute<Boolean>("http://dev.jalmedor.eu/vision-proxy", "backgroundImageTransparent", false);

                // An empty or missing guid is replaced by a new random one. Such a schema
                // therefore gets a different GUID on every load until it is written back with the
                // generated value.
                if (m_Guid == Guid.Empty)
                {
                    m_Guid = Guid.NewGuid();
                }

                m_Gadgets = new List<SchemaGadget>();

                // Elements come back typed only as serializable objects; anything that is not a
                // SchemaGadget is dropped without notice.
                foreach (IRalrovoSerializable element in reader.ReadListOfAbstractObjects("http://dev.jalmedor.eu/vision-proxy", "gadgets"))
                {
                    SchemaGadget gadget = element as SchemaGadget;

                    if (gadget != null)
                    {
                        m_Gadgets.Add(gadget);
                    }
                }

                // Cleared first so that repeated reads into the same instance do not pile up
                // users. A null result from the reader leaves the list empty.
                m_AllowedUsers.Clear();

                IList<String> allowedUsers = reader.ReadListOfValues<String>("http://dev.jalmedor.eu/vision-proxy", "allowedUsers", "user");

                if (allowedUsers != null)
                {
                    m_AllowedUsers.AddRange(allowedUsers);
                }
            }

            public void WriteTo(IWriter writer)
            {
                writer.WriteValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "name", m_Name);
                writer.WriteValueAsAttribute<Guid>("http://dev.jalmedor.eu/vision-proxy", "guid", m_Guid);
                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "id", m_Id);

                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "width", m_Width);
                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "height", m_Height);

                // Only red, green and blue are written, as six hex digits. Reading them back gives
                // a fully opaque colour, so any alpha set on BackgroundColor is lost.
                writer.WriteValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "backgroundColor", SchemaGadget.ColorToRgbString(m_BackgroundColor));
                writer.WriteValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "backgroundImage", m_BackgroundImage);
                writer.WriteValueAsAttribute<Boolean>("http://dev.jalmedor.eu/vision-proxy", "backgroundImageShow", m_BackgroundImageShow);
                writer.WriteValueAsAttribute<Boolean>("http://dev.jalmedor.eu/vision-proxy", "backgroundImageStretch", m_BackgroundImageStretch);
                writer.WriteValueAsAttribute<Boolean>("http://dev.jalmedor.eu/vision-proxy", "backgroundImageTransparent", m_BackgroundImageTransparent);

                SerializationParameters sp = writer.SerializationParameters;

                // Gadgets are included only on request. Without the flag the output has no gadgets
                // element, so it cannot restore this schema's gadgets.
                if (sp != null && sp.GetData(SerializeSchemaGadgets_SerParamKey, false))
                {
                    writer.WriteListOfAbstractObjects<SchemaGadget>("http://dev.jalmedor.eu/vision-proxy", "gadgets", m_Gadgets);
                }

                // The user list is written on every call, each entry as a "user" element inside
                // "allowedUsers", the same names ReadFrom reads.
                writer.WriteListOfValues<String>("http://dev.jalmedor.eu/vision-proxy", "allowedUsers", "user", m_AllowedUsers);
            }
            #endregion
        }
    }
}
