/*
 * Builds JSON-RPC request strings for a device's HTTP endpoint, posts them, and picks lists out of
 * the decoded replies. CreateRequestText and the two limit builders produce the body text.
 * GetResponse sends that text as a UTF-8 POST and returns the reply text. The public Get methods
 * decode the reply with JsonParser and check that its "proc" names the function that was asked
 * for. They return an ArrayList from the "result" object, or null otherwise. SetLimit picks a
 * builder by control type and a content type by the UrlEncoding setting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;
using System.Net;
using System.IO;
using Procurios.Public;
using System.Web;
using System.Security.Cryptography;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SunnyWebBox
{
    public class JsonUtils
    {
		private static string EscapeJsonString(string jsonString)
		{
			return jsonString.Replace("\"", "\\\"");
		}

		private static string CreateRequestText(Functions function, string id, string password)
		{
			// Doubled braces are literal JSON braces in String.Format, and the Functions value is
			// written by its enum name, which is the same text the Get methods compare against the
			// reply's "proc".
			return String.Format("RPC={{\"version\": \"1.0\", \"proc\": \"{0}\", \"id\": \"{1}\", \"format\": \"JSON\" }}",
				function, id);
		}

        /// <summary>
        /// Sends one SetLimit call to the Broadcast device key, writing the same limit to all three
        /// phase channels and the reference parameter's integer value as LimitType; for example,
        /// limit 50 gives PLimitL1, PLimitL2 and PLimitL3 each "50". With urlEncoding only the JSON
        /// after the "RPC=" prefix is encoded.
        /// </summary>
        private static string CreateLimitRequestText(string id, string password, string hwAddress, WriteLimitReferenceParameter referenceParameter, bool urlEncoding, int limit)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{{\"format\":\"JSON\", \"version\":\"1.0\", \"proc\":\"SetLimit\", \"id\":\"{0}\", \"passwd\":\"{1}\", ", id, password);
            sb.Append("\"params\":{\"devices\":[{\"key\":\"Broadcast\",\"channels\":[");
            sb.AppendFormat("{{\"meta\":\"LimitType\",\"value\":\"{0}\"}},", (int)referenceParameter);
            sb.AppendFormat("{{\"meta\":\"HWAddress\",\"value\":\"{0}\"}},", hwAddress);
            sb.AppendFormat("{{\"meta\":\"PLimitL1\",\"value\":\"{0}\"}},", limit);
            sb.AppendFormat("{{\"meta\":\"PLimitL2\",\"value\":\"{0}\"}},", limit);
            sb.AppendFormat("{{\"meta\":\"PLimitL3\",\"value\":\"{0}\"}},", limit);
            sb.Append("]}]}}");
            
            if (urlEncoding)
            {
                return "RPC=" + HttpUtility.UrlEncode(sb.ToString());
            }
            return "RPC=" + sb.ToString();
        }

        // 0：过励磁 1：欠励磁
        private static string CreateCosPhiRequestText(string id, string password, string hwAddress, bool urlEncoding, int limit, int excitation)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{{\"format\":\"JSON\", \"version\":\"1.0\", \"proc\":\"SetLimit\", \"id\":\"{0}\", \"passwd\":\"{1}\", ", id, password);
            sb.Append("\"params\":{\"devices\":[{\"key\":\"Broadcast\",\"channels\":[");
            // LimitType is fixed at 32 here, whereas the active power builder takes it from the
            // reference parameter.
            sb.Append("{\"meta\":\"LimitType\",\"value\":\"32\"},");
            sb.AppendFormat("{{\"meta\":\"HWAddress\",\"value\":\"{0}\"}},", hwAddress);
            sb.AppendFormat("{{\"meta\":\"PowerfactorL1\",\"value\":\"{0}\"}},", limit);
            sb.AppendFormat("{{\"meta\":\"PowerfactorL2\",\"value\":\"{0}\"}},", limit);
            sb.AppendFormat("{{\"meta\":\"PowerfactorL3\",\"value\":\"{0}\"}},", limit);
            sb.AppendFormat("{{\"meta\":\"ExcitationL1\",\"value\":\"{0}\"}},", excitation);
            sb.AppendFormat("{{\"meta\":\"ExcitationL2\",\"value\":\"{0}\"}},", excitation);
            sb.AppendFormat("{{\"meta\":\"ExcitationL3\",\"value\":\"{0}\"}},", excitation);
            sb.Append("]}]}}");
            
            if (urlEncoding)
            {
                return "RPC=" + HttpUtility.UrlEncode(sb.ToString());
            }
            return "RPC=" + sb.ToString();
        }

		private static string GetResponse(string url, string requestText)
		{
			HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
			// Turning off Expect: 100-continue sends the body with the headers instead of waiting
			// for an interim reply.
			req.ServicePoint.Expect100Continue = false;
			return GetResponse(req, requestText, "application/json");
		}
		
		private static string GetResponse(HttpWebRequest req, string requestText, string contentType)
		{
			// ContentLength is set from the encoded byte count before the request stream opens; a
			// character count would be wrong for non-ASCII text.
			byte[] arrBytes = Encoding.UTF8.GetBytes(requestText);
			req.Method = "POST";
			req.ContentType = contentType;
			req.ContentLength = arrBytes.Length;

			Stream stream = null;
			string receiveJsonString = "";

            try
            {
                stream = req.GetRequestStream();
                stream.Write(arrBytes, 0, arrBytes.Length);
                stream.Close();

                using (WebResponse resp = req.GetResponse())
                {
                    using (MemoryStream mem = new MemoryStream())
                    {
                        Int64 contentLength = resp.ContentLength;

                        byte[] buff = new byte[2048];
                        int readLength = 0;
                        using (Stream netStream = resp.GetResponseStream())
                        {
                            // A negative ContentLength means the server declared no length, so
                            // reading runs until Read returns zero; otherwise it stops once the
                            // declared byte count is reached.
                            while (contentLength < 0 || readLength < contentLength)
                            {
                                int count = netStream.Read(buff, 0, 2048);
                                if (count <= 0)
                                {
                                    break;
                                }
                                readLength += count;
                                mem.Write(buff, 0, count);
                            }
                        }

                        receiveJsonString = Encoding.UTF8.GetString(mem.ToArray());
                    }
                }
            }
            catch (Exception)
            { 
            }

			// receiveJsonString is assigned only after a full read, so any exception in sending or
			// reading leaves callers with an empty string.
			return receiveJsonString;
		}

		public static ArrayList GetPlantOverview(HttpWebRequest req)
		{
			string requestText = CreateRequestText(Functions.GetPlantOverview, "1", null);
			string receiveJsonString = GetResponse(req, requestText, "application/json");

			Hashtable json = JsonParser.JsonDecode(receiveJsonString) as Hashtable;

			if (json != null)
			{
				object procVal = json["proc"];
				// A reply without "proc", or naming a different proc, also ends in null.
				if ((procVal != null) && (procVal.ToString() == Functions.GetPlantOverview.ToString()))
				{
                    Hashtable resObject = json["result"] as Hashtable;
					if (resObject != null)
					{
						return resObject["overview"] as ArrayList;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// reqText is posted unchanged, so the caller supplies the whole request body; only the
		/// reply's proc name is checked here.
		/// </summary>
		public static ArrayList GetProcessData(HttpWebRequest req, string reqText)
		{
			string receiveJsonString = GetResponse(req, reqText, "application/json");
			Hashtable json = JsonParser.JsonDecode(receiveJsonString) as Hashtable;

			if (json != null)
			{
				object procVal = json["proc"];
				if ((procVal != null) && (procVal.ToString() == Functions.GetProcessData.ToString()))
				{
					Hashtable resObject = json["result"] as Hashtable;
					if (resObject != null)
					{
						return resObject["devices"] as ArrayList;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// webBoxExists is true whenever the reply decodes to a JSON object, even if proc or result
		/// then does not match, and false otherwise.
		/// </summary>
		public static ArrayList GetDevices(string url, out bool webBoxExists)
		{
			string requestText = CreateRequestText(Functions.GetDevices, "1", null);
			string receiveJsonString = GetResponse(url, requestText);
			Hashtable json = JsonParser.JsonDecode(receiveJsonString) as Hashtable;

			if (json != null)
			{
				webBoxExists = true;
				object procVal = json["proc"];
				if ((procVal != null) && (procVal.ToString() == Functions.GetDevices.ToString()))
				{
					Hashtable resObject = json["result"] as Hashtable;
					if (resObject != null)
					{
						ArrayList result = new ArrayList();
						result.AddRange(resObject["devices"] as ArrayList);

						// i keeps the count from before children are appended, so only top-level
						// devices are scanned and children are flattened one level deep; for
						// example, 2 devices, the first with 3 children, give a 5-entry list.
						for (int i = result.Count, j = 0; j < i; j++)
						{
							Hashtable item = result[j] as Hashtable;
							if ((item != null) && (item["children"] != null))
							{
								result.AddRange(item["children"] as ArrayList);
							}
						}

						return result;
					}
				}
			}
			else
			{
				webBoxExists = false;
			}

			return null;
		}

		/// <summary>
		/// For CosPhi, a negative limit selects excitation 1 and its absolute value is sent, so -95
		/// becomes value 95 with excitation 1. For any other control type the body stays empty but
		/// is still posted.
		/// </summary>
		public static string SetLimit(HttpWebRequest req, SunnyDriverParameters driverParameters, string passwordHash, PowerControlType powerControl, int limit)
		{
            string requestText = string.Empty;
            Random rd = new Random();
            if (powerControl == PowerControlType.ActivePowerControl)
            {
                // The request id falls between 1 and 999, since the upper bound of Random.Next is
                // exclusive.
                int number = rd.Next(1, 1000);
                requestText = CreateLimitRequestText(number.ToString(), passwordHash, driverParameters.HWAddress, driverParameters.WriteLimitReference, driverParameters.UrlEncoding, limit);
            }

            if (powerControl == PowerControlType.CosPhi)
            {
                // 0：过励磁 1：欠励磁
                int excitation = limit < 0 ? 1 : 0;
                requestText = CreateCosPhiRequestText(rd.Next(1, 1000).ToString(), passwordHash, driverParameters.HWAddress, driverParameters.UrlEncoding, Math.Abs(limit), excitation);
            }
			

			string receiveJsonString = string.Empty;
			// With URL encoding the body goes as form data, with TE and no-cache headers added to
			// the same request object.
			if (driverParameters.UrlEncoding)
			{
				req.UserAgent = "RPC client";
				req.Connection = "TE";
				req.Headers.Add("TE", "trailers");
				req.Headers.Add("Cache-Control", "no-cache");
				receiveJsonString = GetResponse(req, requestText, "application/x-www-form-urlencoded");
			}
			else
			{
				receiveJsonString = GetResponse(req, requestText, "application/json");
			}

			// The raw reply text is returned without decoding.
			return receiveJsonString;
		}
    }
}
