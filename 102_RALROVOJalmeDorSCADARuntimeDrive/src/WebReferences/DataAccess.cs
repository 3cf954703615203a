/*
 * A SOAP client for the weather forecast service, built on SoapHttpClientProtocol. Each method
 * sends its arguments through Invoke as one wrapped, literal document request. It then unpacks the
 * reply's return value and two out values: an error number and a modified flag.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.RcWeather.eu.jalmedor.weather {
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    // The weather forecast service's SOAP client (a web reference that did not ship), with the
    // three calls RcWeatherImplementation makes. Each value goes with its "specified" flag, as the
    // service's optional elements need; the address is set from the parameters' Url before a call.

    [WebServiceBinding(Name="DataAccess", Namespace="http://tempuri.org/")]
    public class DataAccess : SoapHttpClientProtocol {

        /// <summary>
        /// A Specified flag set to false leaves its value out of the request; with
        /// fcstHourSpecified false, fcstHour is not sent.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/GetWeatherData", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public float? GetWeatherData(string license, int fcstPointId, [System.Xml.Serialization.XmlIgnore] bool fcstPointIdSpecified, string variable,
            float fcstHour, [System.Xml.Serialization.XmlIgnore] bool fcstHourSpecified, out int err, out bool modified) {
            // Invoke returns the return value first and then the out values, hence results 0, 1
            // and 2.
            object[] results = Invoke("GetWeatherData", new object[] { license, fcstPointId, fcstPointIdSpecified, variable, fcstHour, fcstHourSpecified });
            err = (int)results[1];
            modified = (bool)results[2];
            // The return type is nullable, so a reply without a value gives null.
            return (float?)results[0];
        }

        /// <summary>
        /// Works like GetWeatherData, with begin, end and time step each sent only when its flag is
        /// set.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/GetWeatherDataInterval", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public WeatherDataResponse[] GetWeatherDataInterval(string license, int fcstPointId, [System.Xml.Serialization.XmlIgnore] bool fcstPointIdSpecified, string variable,
            DateTime begin, [System.Xml.Serialization.XmlIgnore] bool beginSpecified, DateTime end, [System.Xml.Serialization.XmlIgnore] bool endSpecified,
            double timeStep, [System.Xml.Serialization.XmlIgnore] bool timeStepSpecified, out int err, out bool modified) {
            object[] results = Invoke("GetWeatherDataInterval", new object[] { license, fcstPointId, fcstPointIdSpecified, variable, begin, beginSpecified, end, endSpecified, timeStep, timeStepSpecified });
            err = (int)results[1];
            modified = (bool)results[2];
            return (WeatherDataResponse[])results[0];
        }

        [SoapDocumentMethod("http://tempuri.org/GetVariableNames", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string[] GetVariableNames(out int err, out bool modified) {
            // Takes no arguments but still returns err and modified.
            object[] results = Invoke("GetVariableNames", new object[0]);
            err = (int)results[1];
            modified = (bool)results[2];
            return (string[])results[0];
        }
    }

    /// <summary>One forecast value of GetWeatherDataInterval.</summary>
    public class WeatherDataResponse {
        /// <summary>
        /// Both fields are serialized as elements with the same names.
        /// </summary>
        public DateTime TimeStamp;
        public double Value;
    }
}
