/*
 * Provides a SOAP client proxy for the portal's PPU web service, built on SoapHttpClientProtocol.
 * The constructor takes the endpoint URL from the driver's application settings. PPUGetValuesLast
 * sends the user, the password and the two ids as a document/literal, wrapped request, and returns
 * the response as a DataSet. The CompletedEventArgs classes only pass the standard asynchronous
 * completion data (error, cancelled flag and user state) to their base and carry no result.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Bawit.eu.bawit.www {
    using System.Web.Services.Protocols;

    // The web reference's proxy for the energy portal's PPU service, written from the driver's
    // call and the delegates of Bawit_www.Designer.cs (its service description did not ship): the
    // endpoint is the Settings URL; the namespace and action follow the service host's defaults.

    /// <remarks/>
    [System.Web.Services.WebServiceBindingAttribute(Name="BasicHttpBinding_IPPUService", Namespace="http://tempuri.org/")]
    public partial class PPUService : SoapHttpClientProtocol {

        public PPUService() {
            // Every new instance starts from the Settings entry. A caller can still set Url on one
            // instance after construction to point only that proxy elsewhere.
            this.Url = global::RALROVO.JalmeDor.SCADA.Runtime.Drivers.Bawit.Properties.Settings.Default.RALROVO_JalmeDor_SCADA_Runtime_Drivers_Bawit_eu_bawit_www_PPUService;
        }

        /// <remarks/>
        [SoapDocumentMethodAttribute("http://tempuri.org/IPPUService/PPUGetValuesLast", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Data.DataSet PPUGetValuesLast([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string user, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string password, int objectId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool objectIdSpecified, int dataPointId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool dataPointIdSpecified) {
            // Invoke serializes the arguments according to the method's attributes. The two
            // Specified flags are marked XmlIgnore, so they are not sent as elements themselves;
            // instead they tell XmlSerializer whether objectId and dataPointId are written at all.
            // Pass true for both to send the ids.
            object[] results = this.Invoke("PPUGetValuesLast", new object[] {user, password, objectId, objectIdSpecified, dataPointId, dataPointIdSpecified});
            // The first result is the deserialized return element. Because it is declared
            // nullable, a nil response comes back as null and not as an empty DataSet.
            return ((System.Data.DataSet)(results[0]));
        }
    }

    // The completion arguments the delegates name (the driver calls no asynchronous method).
    public partial class PPUGetObjectsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs { internal PPUGetObjectsCompletedEventArgs(System.Exception e, bool c, object s) : base(e, c, s) { } }
    public partial class PPUGetDataPointsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs { internal PPUGetDataPointsCompletedEventArgs(System.Exception e, bool c, object s) : base(e, c, s) { } }
    public partial class PPUGetValuesLastCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs { internal PPUGetValuesLastCompletedEventArgs(System.Exception e, bool c, object s) : base(e, c, s) { } }
    public partial class PPUGetValuesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs { internal PPUGetValuesCompletedEventArgs(System.Exception e, bool c, object s) : base(e, c, s) { } }
    public partial class PPUGetCommandsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs { internal PPUGetCommandsCompletedEventArgs(System.Exception e, bool c, object s) : base(e, c, s) { } }
    public partial class PPUSendCommandCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs { internal PPUSendCommandCompletedEventArgs(System.Exception e, bool c, object s) : base(e, c, s) { } }
    public partial class PPUGetReportsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs { internal PPUGetReportsCompletedEventArgs(System.Exception e, bool c, object s) : base(e, c, s) { } }
}
