using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Actions
{
    /// <summary> Represents a redirect to an URI.
    /// SCADA client is redirected to supplied URI</summary>
    [SerializationGuid("76A70FA5-7A83-4BCC-B41B-CFA99E4278A4")]
    public class Redirect : OnEventSchemaAction
    {
        /// <summary> Gets or sets the URI.</summary>
        /// <value> The URI.</value>
        public Uri Uri { get;  set; }

        /// <summary> Gets or sets the redirect parameters, which will be appended relative to uri</summary>
        /// <value> The parameters.</value>
        public string Parameters { get; set; }
        #region ctor


        /// <summary> 
        ///     Initializes a new instance of the <see cref="Redirect"/> class.</summary>
        public Redirect()
        {
        }

        /// <summary> 
        ///     Initializes a new instance of the <see cref="Redirect"/> class.</summary>
        /// <param name="eventName">Name of the event.</param>
        public Redirect(string eventName)
            : base(eventName)
        { }
        #endregion

    

        #region Serialization

        public override string DefaultName
        {
            get { return "redirect"; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            Uri = new Uri(reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "uri", "empty://"), UriKind.RelativeOrAbsolute);
            Parameters = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "params", string.Empty);

        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            if(Uri != null)
            {
			    // AbsoluteUri throws for a relative Uri, so that case falls back to writing the
			    // Uri object itself.
			    try {
				    writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "uri", Uri.AbsoluteUri);
			    } catch {
    				writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "uri", Uri);
	    		}
            }
	        // Parameters are always written, even when null; an absent attribute reads back as an
	        // empty string.
	        writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "params", Parameters);
        }

        #endregion
    }
}
