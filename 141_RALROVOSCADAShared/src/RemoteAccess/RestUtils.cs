/*
 * Validates the format parameters of REST calls and maps them to DataTransmissionFormat. Response
 * formats come as short names checked case-insensitively; request formats come as MIME strings
 * matched by substring. Empty input falls back to JSON, and anything unknown throws
 * ArgumentException. The V3 variants accept JSON only, and the stream overloads reject a null
 * request stream before looking at any format.
 */
using RALROVO.Core.RemoteAccess;
using RALROVO.SCADA.Shared.Runtime.Data.Metadata;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using System;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using System.Xml.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public static class RestUtils
    {
        private const string FormatParameterExcpetionText = "Parameter format must be correctly specified.";
        private const string ReqFormatParameterExcpetionText = "Parameter reqFormat must be correctly specified.";


        public static void CheckReqParams(string respFormat, out DataTransmissionFormat responseFormat)
        {
            if(string.IsNullOrEmpty(respFormat))
            {
                respFormat = "json";
            }
            // Accepts json, xml and txt in any letter case, so "XML" gives Xml and "csv" throws.
            switch(respFormat.ToLower())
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

        public static void CheckReqParams(Stream requestStream, string respFormat, out DataTransmissionFormat responseFormat)
        {
            if (requestStream == null)
            {
                // The null check comes first, so a null stream throws ArgumentNullException even
                // when the format is also invalid.
                throw new ArgumentNullException("request");
            }
            CheckReqParams(respFormat, out responseFormat);
        }

        public static void CheckReqParamsV3(string respFormat, out DataTransmissionFormat responseFormat)
        {
            if(string.IsNullOrEmpty(respFormat))
            {
                respFormat = "json";
            }
            // Only json passes here; "xml" or "txt" throws, although the older check accepts them.
            switch(respFormat.ToLower())
            {
                case "json":
                    responseFormat = DataTransmissionFormat.Json;
                    break;
                default:
                    throw new ArgumentException(FormatParameterExcpetionText);
            }
        }

        public static void CheckReqParamsV3(Stream requestStream, string respFormat, out DataTransmissionFormat responseFormat)
        {
            if (requestStream == null)
            {
                throw new ArgumentNullException("request");
            }
            CheckReqParamsV3(respFormat, out responseFormat);
        }

        public static void CheckReqParams(Stream requestStream, string reqFormatAsMime, string respFormat, out DataTransmissionFormat requestFormat, out DataTransmissionFormat responseFormat)
        {
            // The stream and response format are checked before the request MIME, so a bad
            // response format throws first.
            CheckReqParams(requestStream, respFormat, out responseFormat);
            if (string.IsNullOrEmpty(reqFormatAsMime))
            {
                reqFormatAsMime = "application/json";
            }
            reqFormatAsMime = reqFormatAsMime.ToLower();
            // Contains lets extra parameters pass: "application/json; charset=utf-8" gives Json,
            // while "application/xml" matches neither test and throws. Txt is never chosen for a
            // request.
            if (reqFormatAsMime.Contains("application/json"))
            {
                requestFormat = DataTransmissionFormat.Json;
            }
            else if (reqFormatAsMime.Contains("text/xml"))
            {
                requestFormat = DataTransmissionFormat.Xml;
            }
            else
            {
                throw new ArgumentException(ReqFormatParameterExcpetionText);
            }
        }
    }
}
