/*
 * An on-event action that holds a target Uri and a parameter string, read from and written to the
 * uri and params attributes.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Actions
{
    [SerializationGuid("76A70FA5-7A83-4BCC-B41B-CFA99E4278A4")]
    public class Redirect : OnEventSchemaAction
    {
        #region Properties
        public Uri Uri { get; set; }
        public string Parameters { get; set; }
        #endregion

        #region Constructors
        public Redirect()
        {
        }

        public Redirect(string eventName)
            : base(eventName)
        {
        }
        #endregion

        #region IRalrovoSerializable Members
        public override string DefaultName
        {
            get { return "redirect"; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            string uriText = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/schemas", "uri", "empty://");
            this.Uri = new Uri(uriText, UriKind.RelativeOrAbsolute);
            this.Parameters = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/schemas", "params", string.Empty);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            if (this.Uri != null)
            {
                try
                {
                    // AbsoluteUri throws InvalidOperationException for a relative Uri, and the
                    // catch then writes the Uri object itself.
                    writer.WriteValueAsAttribute("http://dev.vendor.example/scada/schemas", "uri", this.Uri.AbsoluteUri);
                }
                catch
                {
                    writer.WriteValueAsAttribute("http://dev.vendor.example/scada/schemas", "uri", this.Uri);
                }
            }
            // Parameters is written even when it is null or empty, unlike the uri attribute.
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/schemas", "params", this.Parameters);
        }
        #endregion
    }
}
