/*
 * A leaf control carrying one string Content, persisted as element "c" after the base Control
 * fields.
 */
namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
    using RALROVO.Core.Persistence.Serialization;

    [SerializationGuidAttribute("1CC48F2E-AB85-4F2D-9418-37F6087DC24C")]
    public class Dummy : Control
    {
        string m_Content;

        public string Content
        {
            get
            {
                return m_Content;
            }
            set
            {
                m_Content = value;
            }
        }

        /// <summary>
        /// Chains to the string constructor, so Content starts as string.Empty rather than null.
        /// </summary>
        public Dummy() : this(string.Empty)
        {
        }

        public Dummy(string content)
        {
            this.Content = content;
        }

        public override string DefaultName
        {
            get
            {
                return "dummy";
            }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // A missing c element yields string.Empty.
            this.Content = reader.ReadValueAsElement<string>("http://dev.scada.example/scada/schemas", "c", string.Empty);

        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            // A null Content is not written, so reading the output back restores string.Empty
            // instead of null.
            if (null != this.Content)
            {
                writer.WriteValueAsElement<string>("http://dev.scada.example/scada/schemas", "c", this.Content, string.Empty);                
            }
        }
    }
}
