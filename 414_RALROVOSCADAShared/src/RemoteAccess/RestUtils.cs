namespace RALROVO.SCADA.Shared.RemoteAccess
{
    using System;
    using System.IO;

    /// <summary>
    /// static utility class for remote requests
    /// 
    /// </summary>
    public static class RestUtils
    {
        ///<summary> exception text </summary>
        const string FormatParameterExcpetionText = "Parameter format must be correctly specified.";

        ///<summary> exception text </summary>
        const string ReqFormatParameterExcpetionText = "Parameter reqFormat must be correctly specified.";


        /// <summary>
        /// Checks the source stream and the requesting format,
        /// evaluates the response format.
        /// </summary>
        /// <param name="respFormat">Requested responce format in text form.</param>
        /// <param name="responseFormat">The responce format evaluated.</param>
        public static void CheckReqParams(string respFormat, out DataTransmissionFormat responseFormat)
        {
            // fill in format and mime for default json
            if (string.IsNullOrEmpty(respFormat))
            {
                // An empty format means JSON, so callers that omit the parameter get JSON.
                respFormat = "json";
            }

            // The format name is matched without regard to case ("JSON" works); any other value
            // throws ArgumentException.
            switch (respFormat.ToLower())
            {
                case "json":
                    responseFormat = DataTransmissionFormat.Json;
                    break;
                case "xml":
                    responseFormat = DataTransmissionFormat.Xml;
                    break;
                case "txt":
                    responseFormat = DataTransmissionFormat.Txt;
                    break;
                default:
                    throw new ArgumentException(FormatParameterExcpetionText);
            }
        }

        
        /// <summary>
        /// Checks the source stream and the requesting format,
        /// evaluates the response format.
        /// </summary>
        /// <param name="requestStream">Stream to be checked (null disallowed).</param>
        /// <param name="respFormat">Requested responce format in text form.</param>
        /// <param name="responseFormat">The responce format evaluated.</param>
        public static void CheckReqParams(Stream requestStream, string respFormat, out DataTransmissionFormat responseFormat)
        {
            if (requestStream == null)
            {
                // The parameter name given is "request" rather than the actual parameter name.
                throw new ArgumentNullException("request");
            }

            CheckReqParams(respFormat, out responseFormat);
        }

        /// <summary>
        /// V3 accepts only JSON and returns false with a message instead of throwing for other
        /// formats, but a null stream still throws.
        /// </summary>
        public static bool CheckReqParamsV3(Stream requestStream, string respFormat, out DataTransmissionFormat responseFormat, out string errorMessage)
        {
            if (requestStream == null)
            {
                throw new ArgumentNullException("request");
            }

            // fill in format and mime for default json
            if (string.IsNullOrEmpty(respFormat))
            {
                respFormat = "json";
            }

            errorMessage = null;
            // responseFormat is set before the check because out parameters must be assigned on
            // every return path, including the false one.
            responseFormat = DataTransmissionFormat.Json;
            if (respFormat.ToLower() != "json")
            {
                errorMessage = FormatParameterExcpetionText;
                return false;
            }

            return true;
        }


        /// <summary>
        /// Checks the source stream and the requesting format,
        /// evaluates the response format.
        /// </summary>
        /// <param name="requestStream">Stream to be checked (null disallowed).</param>
        /// <param name="reqFormat">Requested data format (mime type).</param>
        /// <param name="respFormat">Requested responce format in text form.</param>
        /// <param name="requestFormat">The request format evaluated.</param>
        /// <param name="responseFormat">The responce format evaluated.</param>
        public static void CheckReqParams(Stream requestStream, string reqFormatAsMime,
            string respFormat, out DataTransmissionFormat requestFormat, out DataTransmissionFormat responseFormat)
        {

            //fill in default for null or empty type og input data in json format (AS handles json only now)
            CheckReqParams(requestStream, respFormat, out responseFormat);

            // fill in format and mime for default json
            if (string.IsNullOrEmpty(reqFormatAsMime))
            {
                // A missing content type is treated as JSON.
                reqFormatAsMime = "application/json";
            }

            reqFormatAsMime = reqFormatAsMime.ToLower();

            // A substring check lets values with parameters, such as "application/json;
            // charset=utf-8", match. JSON is tested first and wins if both types appear.
            if (reqFormatAsMime.Contains("application/json"))
            {
                requestFormat = DataTransmissionFormat.Json;
                return;
            }

            if (reqFormatAsMime.Contains("text/xml"))
            {
                requestFormat = DataTransmissionFormat.Xml;
                return;
            }

            // problem with source
            throw new ArgumentException(ReqFormatParameterExcpetionText);
        }

    }
}
