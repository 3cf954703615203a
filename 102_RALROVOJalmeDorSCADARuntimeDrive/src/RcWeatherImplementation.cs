/*
 * Fetches weather values from a remote web service through one static proxy object shared by the
 * process. Each service call takes a lock, points that object at the URL and HTTP proxy from an
 * RcWeatherParameters instance, then makes one request, so concurrent callers cannot retarget it
 * mid-request. Service failures come back as NaN, an empty dictionary or an empty list, with err
 * set to 1 where there is an err output. ParseCommonName separately splits a configured variable
 * name into its two parts.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Net;
using System.Diagnostics;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.RcWeather.eu.jalmedor.weather;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.RcWeather
{
    /// <summary>
    /// Static wrapper around one shared web service proxy; every call rewrites its Url and Proxy
    /// from the given parameters, so calls are serialized to keep each call's settings its own.
    /// </summary>
    public class RcWeatherImplementation
    {
        /// <summary>
        /// Created once and reused by every call; its Url and Proxy are mutable, so every method
        /// that sets them holds m_ServiceLock for the whole set-up-and-request sequence.
        /// </summary>
        private static RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.RcWeather.eu.jalmedor.weather.DataAccess m_WeatherDataService = new RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.RcWeather.eu.jalmedor.weather.DataAccess();

        private static readonly object m_ServiceLock = new object();


        /// <summary>
        /// Returns one value for variable at fcstHour, narrowed to float for the service. On
        /// success err is whatever the service reports. Null parameters, any exception, or a null
        /// value from the service (value.Value then throws and is caught) give NaN with err = 1.
        /// </summary>
        public static double GetWeatherData(RcWeatherParameters parameters, string variable, double fcstHour, out int err)
        {
            lock (m_ServiceLock)
            try
            {
                if (parameters != null)
                {
                    m_WeatherDataService.Url = parameters.ServerUrl;
                    // A null or empty proxy string means a direct connection. A non-empty user
                    // name adds credentials. Exceptions while building the WebProxy are swallowed
                    // and the request still goes ahead.
                    if (parameters.ServerHttpProxy != null && parameters.ServerHttpProxy.Length > 0)
                    {
                        try
                        {
                            if (parameters.ServerHttpProxyUser != null && parameters.ServerHttpProxyUser.Length > 0)
                                m_WeatherDataService.Proxy = new WebProxy(parameters.ServerHttpProxy, false, null, new NetworkCredential(parameters.ServerHttpProxyUser, parameters.ServerHttpProxyPassword));
                            else
                                m_WeatherDataService.Proxy = new WebProxy(parameters.ServerHttpProxy);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // Cleared explicitly because the object is shared; otherwise a proxy set
                        // by an earlier call would stay in effect.
                        m_WeatherDataService.Proxy = null;
                    }

                    bool modifiedType;
                    float? value =
                        m_WeatherDataService.GetWeatherData(
                            parameters.License,
                            parameters.FcstPointId,
                            true,
                            variable,
                            (float)fcstHour,
                            true,
                            out err,
                            out modifiedType);
                    return value.Value;
                }
            }
            catch { }
            // Reached only for null parameters or a caught exception, since the success path
            // returns inside the try.
            err = 1;
            return double.NaN;
        }

        /// <summary>
        /// Reads the shared timeout without taking the lock.
        /// </summary>
        public static double TimeOut => m_WeatherDataService.Timeout;


        /// <summary>
        /// Returns service values from begin to end, keyed by timestamp, with timeStep passed
        /// through. A null array, null parameters or any exception yields an empty dictionary with
        /// err = 1.
        /// </summary>
        public static Dictionary<DateTime, double> GetWeatherDataInterval(RcWeatherParameters parameters, string variable, DateTime begin, DateTime end, double timeStep, out int err)
        {
            lock (m_ServiceLock)
            try
            {
                if (parameters != null)
                {
                    m_WeatherDataService.Url = parameters.ServerUrl;
                    if (parameters.ServerHttpProxy != null && parameters.ServerHttpProxy.Length > 0)
                    {
                        try
                        {
                            if (parameters.ServerHttpProxyUser != null && parameters.ServerHttpProxyUser.Length > 0)
                                m_WeatherDataService.Proxy = new WebProxy(parameters.ServerHttpProxy, false, null, new NetworkCredential(parameters.ServerHttpProxyUser, parameters.ServerHttpProxyPassword));
                            else
                                m_WeatherDataService.Proxy = new WebProxy(parameters.ServerHttpProxy);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        m_WeatherDataService.Proxy = null;
                    }

                    bool modifiedVariables;
                    eu.jalmedor.weather.WeatherDataResponse[] weatherData =
                        m_WeatherDataService.GetWeatherDataInterval(
                            parameters.License,
                            parameters.FcstPointId,
                            true,
                            variable,
                            begin,
                            true,
                            end,
                            true,
                            timeStep,
                            true,
                            out err,
                            out modifiedVariables);

                    if (weatherData != null)
                    {
                        Dictionary<DateTime, double> dictionary = new Dictionary<DateTime, double>();
                        foreach (eu.jalmedor.weather.WeatherDataResponse wd in weatherData)
                        {
                            // Add throws on a repeated timestamp, and that is caught below. So a
                            // response with duplicates yields an empty dictionary and err = 1, not
                            // a partial result.
                            dictionary.Add(wd.TimeStamp, wd.Value);
                        }
                        return dictionary;
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception text goes only to Trace under the RcWeather category; the caller
                // sees just err and the empty result.
                string err_desc = string.Format("{0}Weather loading error: {1}", 9, exc.ToString());
                Trace.WriteLine(err_desc, "RcWeather");
            }
            err = 1;
            return new Dictionary<DateTime, double>();
        }

        /// <summary>
        /// Returns the parts only when there are exactly two: "X;Y" gives {"X", "Y"}, while "X" or
        /// "X;Y;Z" gives {"???", "???"}.
        /// </summary>
        public static string[] ParseCommonName(string cName)
        {
            string[] parts = cName.Split(';');
            if (parts == null || parts.Length != 2)
                return new string[] { "???", "???" };
            return parts;
        }


        /// <summary>
        /// Null parameters throw on the first property read. That, any other exception, or a
        /// nonzero err from the service all give an empty list.
        /// </summary>
        public static List<string> GetVariablesNames(RcWeatherParameters parameters)
        {
            int err;
            bool modifiedNames = true;
            lock (m_ServiceLock)
            try
            {
                m_WeatherDataService.Url = parameters.ServerUrl;
                if (parameters.ServerHttpProxy != null && parameters.ServerHttpProxy.Length > 0)
                {
                    try
                    {
                        if (parameters.ServerHttpProxyUser != null && parameters.ServerHttpProxyUser.Length > 0)
                            m_WeatherDataService.Proxy = new WebProxy(parameters.ServerHttpProxy, false, null, new NetworkCredential(parameters.ServerHttpProxyUser, parameters.ServerHttpProxyPassword));
                        else
                            m_WeatherDataService.Proxy = new WebProxy(parameters.ServerHttpProxy);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    m_WeatherDataService.Proxy = null;
                }

                List<string> names = new List<string>(m_WeatherDataService.GetVariableNames(out err, out modifiedNames));
                if (err != 0)
                    return new List<string>();
                return names;
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }

    }
}
