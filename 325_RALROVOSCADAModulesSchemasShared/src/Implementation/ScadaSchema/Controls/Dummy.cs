/*
 * A minimal control that carries one string, Content, stored as the c element after the base
 * control fields. The parameterless constructor sets Content to string.Empty. A null Content is
 * not written, and a missing c element reads back as string.Empty.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("1CC48F2E-AB85-4F2D-9418-37F6087DC24C")]
    public class Dummy : Control
    {
        private string m_Content;

        public string Content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public Dummy()
            : this(string.Empty)
        { }

        public Dummy(string content)
        {
            this.Content = content;
        }

        public override string DefaultName
        {
            get { return "dummy"; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            Content = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "c", string.Empty);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            if (Content != null)
                writer.WriteValueAsElement("http://schemas.example/scada/schemas", "c", Content, string.Empty);
        }
    }
}
