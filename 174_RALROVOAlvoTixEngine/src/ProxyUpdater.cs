/*
 * Keeps a device's variables mirrored on a remote web-service proxy from a background thread.
 * Start launches Execute, which loops until Stop clears m_Running. On a reconnect pass it builds a
 * fresh proxy client, tries each configured URL (FindConnectionParameters), then creates a runtime
 * mirror and gathers variable descriptions (RegisterAllData). Every pass uploads the LCD menu file
 * when it has changed, exchanges gzip-compressed variable images in simple or full mode, applies
 * returned values to the device storage and sleeps. Timing fields such as m_LastRequestDuration
 * and m_SuggestedWaitAfterRequest are shared by all calls and fed back to the proxy. Any exception
 * forces the next pass to reconnect, and the mirror is deleted when the loop ends.
 */
using System;
using System.Timers;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.DataAccess.Server;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.Engine.AlvoTixProxy;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Security.Authentication;
using System.Web.Services.Protocols;
using System.Web;
using System.Reflection;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Xml;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.AlvoTix.Engine.TorsaRixAccess;

namespace RALROVO.AlvoTix.Engine
{
	/// <summary>
	/// One instance drives one worker thread and one session id. Several fields are settings that
	/// proxy responses may overwrite while running: chunk sizes, refresh rate, request timeout and
	/// the wait after each request.
	/// </summary>
	internal class ProxyUpdater
	{
        /// <summary>
        /// Version stamp given to every description list and to every SetVariables call in this
        /// class. Individual descriptions built for requested or expired variables carry their own
        /// RemoteVersion(0, 3, 0, 0) instead.
        /// </summary>
        private static readonly RemoteVersion m_RemoteVersion = new RemoteVersion(0, 7, 0, 0);

		/// <summary>
		/// Compared with the length of a gzip buffer of images. When a chunk exceeds it and the
		/// chunk size is above 1, the chunk size is halved and the chunk is rebuilt.
		/// </summary>
		private readonly static int m_MaxArrayLength = 128000;    //bytes
		/// <summary>
		/// UploadFile compares this with the file size divided by 1024 using integer division. With
		/// the default of 1000, a file passes while that quotient is at most 1000.
		/// </summary>
		private int m_MaxSentFileSize = 1000; // if greater, do not send the file

		/// <summary>
		/// Severity codes passed as the first argument of EventLog.WriteLineToBuffer.
		/// WriteMessageToLog pairs them with class 10. LogClassRuntime is used only when an LCD
		/// menu upload fails.
		/// </summary>
		private const int LogSeverityDebug = 1;
		private const int LogSeverityTrace = 2;
		private const int LogSeverityInfo = 4;
		private const int LogSeverityDiagnostic = 6;
		private const int LogSeverityHigh = 9;
		private const int LogClassRuntime = 12;

		/// <summary>
		/// Created once per instance and sent as an XML string with every proxy call. It is not
		/// renewed on reconnect, so a reconnect re-creates the runtime mirror under the same
		/// session id.
		/// </summary>
		private Guid m_SessionId;
		/// <summary>
		/// Written by Start and Stop on the caller's thread and read by the worker thread, hence
		/// volatile. Every wait loop in this class checks it so Stop does not hang long.
		/// </summary>
		private volatile bool m_Running;
		private AlvoTixDevice m_Device;
		private Thread m_Updater;
        private string m_User;
        private string m_Password;
        private List<string> m_ProxyUrls;
		private int m_RequestTimeout;
		/// <summary>
		/// In seconds. Full mode sleeps this many one-second steps per pass. It is also sent to the
		/// proxy when the runtime mirror is created, and a ProxyRefreshDelay answer can replace it.
		/// </summary>
		private int m_RefreshRate;
		private int m_DescriptionChunkSize;
		private int m_ImageChunkSize;
		private VariableSelection m_TypeOfVariablesToSend;
		private bool m_ProxyCanSetTrafficParameters;
		private bool m_SimpleMode = true;
		private int m_SimpleModeSleep = 5000; //ms
		private int m_SimpleModeChunkSize = 1; //values per variable
		private int m_SimpleModeTimeToLive = 3600; //seconds

		/// <summary>
		/// Persists between calls to ExchangeDataSimple, so each call sends the next slice of
		/// allItems. It wraps to 0 once it reaches the item count.
		/// </summary>
		private int m_LastSentVariableIndex = 0;
		/// <summary>
		/// Milliseconds. When it is not -1, it replaces every wait hint the proxy returns after a
		/// request. ProccessTrafficParameters sets it from a SuggestedWaitAfterRequest given in
		/// seconds.
		/// </summary>
		private long m_SuggestedWaitAfterRequest = -1;	// -1 == not used
		/// <summary>
		/// Duration of the most recent proxy call in DateTime ticks (100 ns). Each call sends the
		/// previous value back to the proxy before overwriting it.
		/// </summary>
		private long m_LastRequestDuration = 0;
		/// <summary>
		/// Ticks spent sending all values in the last exchange pass, reported to the proxy as
		/// LastSendAllValuesDuration.
		/// </summary>
		private long m_LastSendAllValuesDuration = 0;
		/// <summary>
		/// Counts completed passes since the last reconnect. Execute resets it at each reconnect.
		/// </summary>
		private int m_LogCounter = 0;
		/// <summary>
		/// Set by FindConnectionParameters to the URL that answered. UploadFile takes its scheme,
		/// host and port, so it stays null until a connection has succeeded.
		/// </summary>
		private Uri m_CurrentProxyUri;
        private string m_HttpProxy;
        private string m_HttpProxyUserName;
        private string m_HttpProxyPassword;
        private string m_HttpProxyUserDomain;
		/// <summary>
		/// UTC write time of the last LCD menu file that was uploaded. MinValue makes any existing
		/// file count as changed on the first pass.
		/// </summary>
		private DateTime m_LastLcdMenuFileSaveTime = DateTime.MinValue;

        /// <summary>
        /// Every message from this helper is logged under class 10 with the given severity.
        /// </summary>
        private void WriteMessageToLog(int severity, string message)
        {
            AlvoTixDevice.EventLog.WriteLineToBuffer(severity, 10, message);
        }

		/// <summary>
		/// Only stores settings; no network traffic happens until Start. proxyUrls must not be
		/// null, because CreateAvailableProxiesList enumerates it.
		/// </summary>
		public ProxyUpdater(AlvoTixDevice device, 
                            string user, string password, 
                            string[] proxyUrls, 
                            int requestTimeout, 
                            int refreshRate, 
                            VariableSelection typeOfVariablesToSend, 
                            int descriptionChunkSize,
                            int imageChunkSize,
                            bool proxyCanSetTrafficParameters,
                            bool simpleMode,
							int simpleModeSleep,
							int simpleModeChunkSize,
							int simpleModeTimeToLive,
							int maxSentFileSize,
                            string httpProxy,
                            string httpProxyUserName,
                            string httpProxyPassword,
                            string httpProxyUserDomain)
		{
			m_SessionId = Guid.NewGuid();
            m_User = user;
            m_Password = password;
            CreateAvailableProxiesList(proxyUrls);
            m_HttpProxy = httpProxy;
            m_HttpProxyUserName = httpProxyUserName;
            m_HttpProxyPassword = httpProxyPassword;
            m_HttpProxyUserDomain = httpProxyUserDomain;
			m_RequestTimeout = requestTimeout;
			m_RefreshRate = refreshRate;
			m_TypeOfVariablesToSend = typeOfVariablesToSend;
			m_DescriptionChunkSize = descriptionChunkSize;
			m_ImageChunkSize = imageChunkSize;
			m_ProxyCanSetTrafficParameters = proxyCanSetTrafficParameters;
			m_SimpleMode = simpleMode;
			m_SimpleModeSleep = simpleModeSleep;
			m_SimpleModeChunkSize = simpleModeChunkSize;
			m_SimpleModeTimeToLive = simpleModeTimeToLive;
			m_MaxSentFileSize = maxSentFileSize;
			m_SuggestedWaitAfterRequest = -1;
			m_LastRequestDuration = 0;
			m_LastSendAllValuesDuration = 0;

			// A refresh rate of 0 or less becomes 1. This way the full-mode countdown in Execute
			// waits at least one second per pass.
			if (m_RefreshRate < 1)
				m_RefreshRate = 1;

			m_Device = device;
			m_LastLcdMenuFileSaveTime = DateTime.MinValue;
		}

		/// <summary>
		/// Copies the URLs into a list owned by this instance, keeping their order, which is the
		/// order FindConnectionParameters tries them in. A null array throws NullReferenceException
		/// on foreach.
		/// </summary>
		private void CreateAvailableProxiesList(string[] urls)
		{
            m_ProxyUrls = new List<string>();
			foreach (string s in urls)
				m_ProxyUrls.Add(s);
		}

		/// <summary>
		/// m_Running is set before the thread starts so that Execute's loop condition is already
		/// true. Status -1 is published right after the thread starts.
		/// </summary>
		public void Start()
		{
			m_Running = true;
			m_Updater = new Thread(Execute);
			m_Updater.Name = "AlvoTix Proxy Updater Thread";
			m_Updater.Start();
            SetStatusVariable(-1);
		}

		/// <summary>
		/// Must follow Start, since m_Updater is assigned only there. Join blocks until Execute has
		/// finished any web call in progress and its closing DeleteRuntimeMirror call. Only then is
		/// status -1 published.
		/// </summary>
		public void Stop()
		{
			m_Running = false;
			m_Updater.Join();
            SetStatusVariable(-1);
		}

		/// <summary>
		/// Thread body. It returns at once, without logging, when there are no proxy URLs.
		/// Otherwise it runs the reconnect/exchange loop and deletes the mirror afterwards. The
		/// outer catch swallows anything that escapes, and "Exit" is logged on every path past the
		/// URL check.
		/// </summary>
		public void Execute()
        {
            if ((m_ProxyUrls == null) || (m_ProxyUrls.Count == 0))
                return;
            try
            {
                WriteMessageToLog(LogSeverityHigh, "Proxy access started.");

                // Starts true so the first pass performs the full connect and registration
                // sequence. It is cleared only at the end of a pass that completed without
                // exception.
                bool loopReconnect = true;
                ArrayList allItems = new ArrayList();
                VariableDescriptionList variableDescriptions = null;

                // Because loopReconnect starts true, the first pass replaces this client. It is
                // used as built only when m_Running is already false on entry; in that case the
                // close block sends DeleteRuntimeMirror through it.
                AlvoTixProxyAccess proxyAccess = new AlvoTixProxyAccess();
                List<Guid> configuredItemsGuids = new List<Guid>();
                // Credentials are attached only when a user name is non-empty and the password is
                // non-null, and a null domain becomes "". The true argument of WebProxy makes
                // local addresses bypass the HTTP proxy.
                if (this.m_HttpProxy != null && this.m_HttpProxy.Length > 0)
                {
                    if ((this.m_HttpProxyUserName != null && this.m_HttpProxyUserName.Length > 0)
                        && this.m_HttpProxyPassword != null)
                    {
                        proxyAccess.Proxy = new System.Net.WebProxy(this.m_HttpProxy,
                            true, new string[] { },
                            new System.Net.NetworkCredential(this.m_HttpProxyUserName, this.m_HttpProxyPassword,
                                this.m_HttpProxyUserDomain != null ? this.m_HttpProxyUserDomain : ""));
                    }
                    else
                    {
                        proxyAccess.Proxy = new System.Net.WebProxy(new Uri(this.m_HttpProxy), true);
                    }
                }

                #region Loop

                while (m_Running)
                {
					try
					{
						// Full mode refreshes traffic parameters at the start of every pass after
						// the first successful one. Reconnect passes skip this because
						// FindConnectionParameters already exchanged them.
						if (!loopReconnect && !m_SimpleMode)
						{
							ProccessTrafficParameters(proxyAccess, m_ProxyCanSetTrafficParameters, false);
						}

						if (loopReconnect) 
						{

							#region Loop - Reconnect

							m_LogCounter = 0;

							WriteMessageToLog(LogSeverityDiagnostic, "Loop: Reconnect");

							// allItems is rebuilt from the new registration, so items added by
							// earlier requested-variable handling are dropped.
							allItems.Clear();
							// A fresh client resets Url, Timeout and any connection state.
							// FindConnectionParameters assigns Url and Timeout again below.
							proxyAccess = new AlvoTixProxyAccess();

                            if (this.m_HttpProxy != null && this.m_HttpProxy.Length > 0)
                            {
                                if ((this.m_HttpProxyUserName != null && this.m_HttpProxyUserName.Length > 0)
                                    && this.m_HttpProxyPassword != null)
                                {
                                    proxyAccess.Proxy = new System.Net.WebProxy(this.m_HttpProxy,
                                        true, new string[] { }, 
                                        new System.Net.NetworkCredential(this.m_HttpProxyUserName, this.m_HttpProxyPassword,
                                            this.m_HttpProxyUserDomain != null ? this.m_HttpProxyUserDomain : ""));
                                }
                                else
                                {
                                    proxyAccess.Proxy = new System.Net.WebProxy(new Uri(this.m_HttpProxy), true);
                                }
                            }

                            WriteMessageToLog(LogSeverityTrace, "Loop: FindConnectionParams");

							// Returns only after some URL answered the parameter exchange;
							// otherwise it throws, and the generic catch schedules another
							// reconnect.
							FindConnectionParameters(proxyAccess);

                            WriteMessageToLog(LogSeverityTrace, "Loop: FindConnectionParams - Complete");

                            WriteMessageToLog(LogSeverityDiagnostic, "Loop: Registering data");

							// RegisterAllData throws InvalidCredentialsException itself when the
							// proxy reports wait == -1. Any other failure comes back as null.
							variableDescriptions = RegisterAllData(proxyAccess);

							if (variableDescriptions == null)
								throw new ApplicationException("Cannot register data.");

                            WriteMessageToLog(LogSeverityTrace, "Loop: Registering data - Complete");

							// Maps each registered description to its store item by GUID.
							// Descriptions with no store item are skipped. The AccessGUIDs
							// collected here decide later whether an expired variable is dropped
							// or re-registered.
							for (int i = 0; i < variableDescriptions.Count; i++)
							{
                                VariableItem item = m_Device.InternalDataStore.VariablesStore[variableDescriptions[i].GUID];
								if (item != null) 
								{
									allItems.Add(item);
									configuredItemsGuids.Add(item.AccessGUID);
								}
							}
							#endregion Loop - Reconnect
						}

						// LcdMenuFileChanged also returns true for a missing file, so File.Exists
						// keeps a missing or empty path from being uploaded. The file name is
						// re-read from the config on each call.
						if (LcdMenuFileChanged(GetLCDMenuFileName(), m_LastLcdMenuFileSaveTime) && File.Exists(GetLCDMenuFileName()))
                        {
                            try
                            {
                                // Upload failures are only logged and do not trigger a reconnect.
                                // The stored write time stays old, so the upload is retried on the
                                // next pass.
                                UploadFile();
                                // Recorded only after UploadFile returns. A file skipped for
                                // exceeding m_MaxSentFileSize also returns normally, so it is not
                                // retried until its write time changes again.
                                m_LastLcdMenuFileSaveTime = File.GetLastWriteTimeUtc(GetLCDMenuFileName());
                            }
                            catch (Exception uploadEx)
                            {
                                AlvoTixDevice.EventLog.WriteLineToBuffer(LogSeverityHigh,
                                    LogClassRuntime, string.Format("Proxy exception: {0}", uploadEx.ToString()));
                            }
                        }

						// Status 2 is published before each data exchange. Status 1 is set by
						// RegisterAllData, and 0 or 10 by the error paths.
						SetStatusVariable(2);							// starting ReceiveSetData
						WriteMessageToLog(LogSeverityDebug, "Loop: Receive set data");

						if (!m_Running)
							break;

						if (m_SimpleMode)
						{
							// A false result forces the next pass to reconnect. An extra
							// m_SimpleModeSleep delay follows, and the rest of this pass is
							// skipped.
							if (!ExchangeDataSimple(proxyAccess, allItems, variableDescriptions))
							{
								loopReconnect = true;
								SetStatusVariable(0);	// proxy refused, leave
								Thread.Sleep(m_SimpleModeSleep);
								continue;
							}
						}
						else
						{
							//Register Requested and trim expired
							GetRequestedAndExpiredVariables(proxyAccess, allItems, configuredItemsGuids);

							ExchangeData(proxyAccess, allItems);
						}

						if (!m_Running)
							break;

						// Short pause between the exchange and the validity step.
						Thread.Sleep(20);

						WriteMessageToLog(LogSeverityDebug, "Loop: Create and send");

						// SetDataValidity runs only on a pass that reconnected, after the first
						// exchange has filled the mirror. A false isValidDataSet throws, so the
						// next pass reconnects again.
						if (loopReconnect) // if previous loop iteration ended with Runtime mirror in unknown state
                        {
							bool isValidDataSet;
							bool hasChanged;
							proxyAccess.SetDataValidity(XmlConvert.ToString(m_SessionId), m_User, m_Password, true, true, out isValidDataSet, out hasChanged);
							if (!isValidDataSet)
								throw new Exception("Proxy did not respond to SetDataValidity()");
                        }

						WriteMessageToLog(LogSeverityDebug, "Loop: Sleep " + m_RefreshRate + " s");
						// Simple mode waits a fixed number of milliseconds. Full mode sleeps in
						// one-second steps, checking m_Running between them, so Stop waits at most
						// about one second here. For example, m_RefreshRate 5 gives five sleeps.
						if (m_SimpleMode)
						{
							Thread.Sleep(m_SimpleModeSleep);
						}
						else
						{
							int countDown = m_RefreshRate;
							while (countDown-- > 0)
							{
								if (!m_Running)
									break;

								Thread.Sleep(1000);
							}
						}

                        loopReconnect = false;
                        m_LogCounter++;
                    }
                    catch (WebException webex)
                    {
                        // KeepAliveFailure is ignored: loopReconnect and the status keep their
                        // values, and the loop starts its next pass immediately on the same
                        // client. Every other status logs the exception details and schedules a
                        // reconnect.
                        if (webex.Status != WebExceptionStatus.KeepAliveFailure)
                        {
                            loopReconnect = true;
                            SetStatusVariable(0);
                            WriteMessageToLog(LogSeverityHigh, "-----------------------------------------------------");
                            WriteMessageToLog(LogSeverityHigh, "- WebException                                      -");
                            WriteMessageToLog(LogSeverityHigh, "-----------------------------------------------------");
                            if (webex.HelpLink != null)
                            {
                                WriteMessageToLog(LogSeverityHigh, "--- HelpLink ----------------------------------------");
                                WriteMessageToLog(LogSeverityHigh, webex.HelpLink);
                            }
                            if (webex.InnerException != null)
                            {
                                WriteMessageToLog(LogSeverityHigh, "--- InnerException ----------------------------------");
                                WriteMessageToLog(LogSeverityHigh, webex.InnerException.ToString());
                            }
                            WriteMessageToLog(LogSeverityHigh, "--- Message -----------------------------------------");
                            WriteMessageToLog(LogSeverityHigh, webex.Message);
                            if (webex.Response != null)
                            {
                                WriteMessageToLog(LogSeverityHigh, "--- Response ----------------------------------------");
                                WriteMessageToLog(LogSeverityHigh, webex.Response.ToString());
                            }
                            if (webex.Source != null)
                            {
                                WriteMessageToLog(LogSeverityHigh, "--- Source ------------------------------------------");
                                WriteMessageToLog(LogSeverityHigh, webex.Source);
                            }
                            if (webex.StackTrace != null)
                            {
                                WriteMessageToLog(LogSeverityHigh, "--- StackTrace --------------------------------------");
                                WriteMessageToLog(LogSeverityHigh, webex.StackTrace);
                            }
                            WriteMessageToLog(LogSeverityHigh, "--- Status ------------------------------------------");
                            WriteMessageToLog(LogSeverityHigh, webex.Status.ToString());
                            WriteMessageToLog(LogSeverityHigh, "-----------------------------------------------------");
                        }
                    }
                    catch (InvalidCredentialsException)
                    {
                        // Status 10 marks rejected credentials. There is no delay in this handler,
                        // so the next pass tries to connect and register again right away.
                        loopReconnect = true;
                        SetStatusVariable(10);                          // invalid credentials
                        WriteMessageToLog(LogSeverityHigh, "-----------------------------------------------------");
                        WriteMessageToLog(LogSeverityHigh, "- InvalidCredentialsException                       -");
                        WriteMessageToLog(LogSeverityHigh, "-----------------------------------------------------");
                    }
                    catch (Exception ex)
                    {
                        // Catches everything else, including the ApplicationExceptions thrown when
                        // the proxy reports an error and the ArgumentException from
                        // FindConnectionParameters. All of them lead to status 0 and a reconnect.
                        loopReconnect = true;
                        SetStatusVariable(0);
                        WriteMessageToLog(LogSeverityHigh, "-----------------------------------------------------");
                        WriteMessageToLog(LogSeverityHigh, "- Exception                                         -");
                        WriteMessageToLog(LogSeverityHigh, "-----------------------------------------------------");
                        WriteMessageToLog(LogSeverityHigh, "--- Message -----------------------------------------");
                        WriteMessageToLog(LogSeverityHigh, ex.Message);
                        WriteMessageToLog(LogSeverityHigh, "--- StackTrace --------------------------------------");
                        WriteMessageToLog(LogSeverityHigh, ex.StackTrace);
                        WriteMessageToLog(LogSeverityHigh, "-----------------------------------------------------");
                    }
                }

                #endregion Loop

                #region Close

				// Runs once after the loop ends, on the client of the last pass. Both out
				// arguments write the same local, and the outcome is only logged; an exception is
				// logged at Info level and then ignored.
				try
				{
					WriteMessageToLog(LogSeverityInfo, "Loop: DeleteRuntimeMirror");
					bool isRuntimeDeleted;
					proxyAccess.DeleteRuntimeMirror(XmlConvert.ToString(m_SessionId), m_User, m_Password, out isRuntimeDeleted, out isRuntimeDeleted);
                    WriteMessageToLog(LogSeverityInfo, "Loop: DeleteRuntimeMirror - Done"); 
				}
				catch (Exception ex)
				{
					WriteMessageToLog(LogSeverityInfo, "Loop: DeleteRuntimeMirror - Exception\n" + ex.ToString());
				}

                #endregion Close
            }
            catch (System.Exception)
            {
                // no need to do anything
            }
            WriteMessageToLog(LogSeverityHigh, "Exit");
		}

		/// <summary>
		/// Both lists are fetched before either is processed. Requested ids are added to allItems
		/// and registered. Expired ids that were not configured at the last reconnect are removed;
		/// configured ones are re-registered under their AccessGUID. A null list from a failed
		/// fetch means there is nothing to do for that list.
		/// </summary>
		private void GetRequestedAndExpiredVariables(AlvoTixProxyAccess proxyAccess, ArrayList allItems, List<Guid> configuredItems)
		{
			//Requested
			List<Guid> req = GetRequestedVariables(proxyAccess);
			List<Guid> exp = GetExpiredVariables(proxyAccess);
            if (req != null && req.Count > 0)
			{
				// Unknown ids give a null item, so the property access in the try throws and no
				// description is added for them; the empty catch keeps the other ids going.
				VariableDescriptionList descr = new VariableDescriptionList(m_RemoteVersion);

				foreach (Guid id in req)
				{
					VariableItem item = m_Device.InternalDataStore.VariablesStore[id];

					if (item != null && !allItems.Contains(item))
						allItems.Add(item);

					try
					{
						descr.AddDescription(new VariableDescription(new RemoteVersion(0, 3, 0, 0),
																	id,
																	item.EngineVariable.Name,
																	item.VariableNamePrefix,
																	item.EngineVariable.Unit,
																	VariableImage.GetVariableType(item.EngineVariable)));
					}
					catch (Exception) { }
				}

				// sendTrafficParameters is false, so registering here does not trigger extra
				// parameter exchanges. If every description failed, the list is empty and
				// RegisterVariables sends nothing.
				RegisterVariables(descr, proxyAccess, false);
			}

			//Expired
            if (exp != null && exp.Count > 0)
			{
				VariableDescriptionList descr = new VariableDescriptionList(m_RemoteVersion);

				foreach (Guid id in exp)
				{
					VariableItem item = m_Device.InternalDataStore.VariablesStore[id];

					if (item != null)
					{
						// Only variables absent from the reconnect-time registration are dropped;
						// the rest are described again so the proxy keeps them.
						if (configuredItems == null || !configuredItems.Contains(item.AccessGUID))
						{
							allItems.Remove(item);
						}
						else
						{
							try
							{
								descr.AddDescription(new VariableDescription(new RemoteVersion(0, 3, 0, 0),
																			item.AccessGUID,
																			item.EngineVariable.Name,
																			item.VariableNamePrefix,
																			item.EngineVariable.Unit,
																			VariableImage.GetVariableType(item.EngineVariable)));
							}
							catch (Exception) { }
						}
					}
				}

				RegisterVariables(descr, proxyAccess, false);
			}
		}

        /// <summary>
        /// Returns the GUIDs the proxy asks for, or null on any failure. That covers a transport
        /// error, an invalid data set and a malformed GUID string, because the catch swallows the
        /// exception. The request time is stored before the post-request sleep, so the sleep is not
        /// counted.
        /// </summary>
        private List<Guid> GetRequestedVariables(AlvoTixProxyAccess proxyAccess)
        {
            try
            {
				DateTime startTime = DateTime.UtcNow;
				long startTick = startTime.Ticks;
				int chunkDelaySuggestion = 0;
				bool hasChanged;
				bool specified;
				bool isValidDataSet;
				string[] varIds =
					proxyAccess.GetRequestedVariables(XmlConvert.ToString(m_SessionId), m_User, m_Password, out hasChanged, out specified, out isValidDataSet, out specified);
				m_LastRequestDuration = DateTime.UtcNow.Ticks - startTick;

				// chunkDelaySuggestion is never assigned after its initial 0. Without a suggested
				// wait, this call therefore does not sleep.
				if (m_SuggestedWaitAfterRequest != -1)						// m_SuggestedWaitAfterRequest from FindConnectionParameters may have
					Thread.Sleep((int)m_SuggestedWaitAfterRequest);			// been computed
				else
					Thread.Sleep(chunkDelaySuggestion);

				if (!isValidDataSet)
					throw new ApplicationException("GetRequestedVariables returned error.");

				if (varIds != null)
				{
					List<Guid> res = new List<Guid>();

					foreach (string i in varIds)
						res.Add(new Guid(i));

					return res;
				}
                
            }
            catch (System.Exception)
            {
                // no need to do anything
            }
            return null;
        }

		/// <summary>
		/// Same pattern as GetRequestedVariables, for the variables the proxy reports as expired.
		/// The wait rules are the same, and any failure again yields null.
		/// </summary>
		private List<Guid> GetExpiredVariables(AlvoTixProxyAccess proxyAccess)
		{
			try
			{
				DateTime startTime = DateTime.UtcNow;
				long startTick = startTime.Ticks;
				int chunkDelaySuggestion = 0;
				bool hasChanged;
				bool specified;
				bool isValidDataSet;
				string[] varIds =
					proxyAccess.GetExpiredVariables(XmlConvert.ToString(m_SessionId), m_User, m_Password, out hasChanged, out specified, out isValidDataSet, out specified);
				m_LastRequestDuration = DateTime.UtcNow.Ticks - startTick;

				if (m_SuggestedWaitAfterRequest != -1)						// m_SuggestedWaitAfterRequest from FindConnectionParameters may have
					Thread.Sleep((int)m_SuggestedWaitAfterRequest);			// been computed
				else
					Thread.Sleep(chunkDelaySuggestion);

				if (!isValidDataSet)
					throw new ApplicationException("GetRequestedVariables returned error.");

				if (varIds != null)
				{
					List<Guid> res = new List<Guid>();

					foreach (string i in varIds)
						res.Add(new Guid(i));

					return res;
				}

			}
			catch (System.Exception)
			{
				// no need to do anything
			}
			return null;
		}

        /// <summary>
        /// Serializes allItems into chunks of m_ImageChunkSize images, gzip-compresses each chunk
        /// and exchanges it through DoExchangeValues, which also applies the values returned.
        /// allSent becomes true in the first iteration, so the do-while body runs once. After the
        /// chunks, a single exchange with no payload follows if the last reply reported
        /// notFinishedYet. With no items, isLoopReconnect is still true, so exactly one empty
        /// exchange is made.
        /// </summary>
        private void ExchangeData(AlvoTixProxyAccess proxyAccess, ArrayList allItems)
        {
            bool isLoopReconnect = true;    // enter the outer cycle
            bool allSent = false;          // enter the inner cycle

            // outer cycle - try to send chunks until one returns 0 notFinishedYet
            VariableImageList images = new VariableImageList();

			DateTime startTime = DateTime.UtcNow;
			long startDataExchangeTick = startTime.Ticks;
			int idx = 0;

            do
            {
                // inner cycle - try to send all images in chunks
                if (!allSent)
                {
                    for (int i = 0; i < allItems.Count; i++)
                    {
                        if (!allSent)
                        {
                            images.AddVariable(new VariableImage((allItems[i] as VariableItem).EngineVariable));
                            if (images.Count >= m_ImageChunkSize || i == allItems.Count - 1)
                            {
                                // with big TCP packets (2000) from server : use small chunks ;
                                // with small chunks : use big TCP packets
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    using (GZipStream gzipStream = new GZipStream(ms, CompressionMode.Compress, true))
                                    {
                                        using (BinaryWriter bw = new BinaryWriter(gzipStream))
                                        {
                                            images.Send(bw, true);
                                            // After the reset, the for loop's increment resumes at
                                            // idx + 1. Example: with chunk size 100 and idx 99, a
                                            // chunk of items 100–199 compressing to more than
                                            // 128000 bytes sets the size to 50. Items 100–149 are
                                            // then rebuilt.
                                            if (ms.Length > m_MaxArrayLength && m_ImageChunkSize > 1)
                                            {
                                                m_ImageChunkSize = m_ImageChunkSize / 2;
                                                i = idx;
                                                images = new VariableImageList();
                                                continue;
                                            }
                                            bw.Flush();
                                        }
                                    }

                                    // Runs after the GZipStream has been disposed, which completes
                                    // the compressed data. leaveOpen true keeps ms usable for
                                    // ToArray.
                                    DoExchangeValues(proxyAccess, ms, out isLoopReconnect);
                                    idx = i;
                                }

                                // Stop ends the chunk loop early. allSent is still set afterwards,
                                // so the remaining items are not sent in this pass.
                                if (!m_Running)
                                    break;

                                images = new VariableImageList();
                            }
                        }
                    }

					allSent = true;

					m_LastSendAllValuesDuration = DateTime.UtcNow.Ticks - startDataExchangeTick;
				}

                // when the server returns allSent:
                // - do exchange with ms == null
                if (isLoopReconnect)
                {
                    DoExchangeValues(proxyAccess, null, out isLoopReconnect);
                }

                if (!m_Running)
                    break;

            }
            // outer cycle - try to send chunks until one returns 0 notFinishedYet
            while (isLoopReconnect && !allSent);
        }

		/// <summary>
		/// Sends one compressed chunk, or null for an empty exchange, together with the previous
		/// request duration. The proxy's returned buffer is read with a plain BinaryReader and
		/// written into the device storage. The method sleeps per the suggested wait or the proxy's
		/// waitBefore, then throws if the proxy reported failure. When it returns, the result is
		/// true.
		/// </summary>
		private bool DoExchangeValues(AlvoTixProxyAccess proxyAccess, MemoryStream ms, out bool notFinishedYet)
		{
			long startTick = DateTime.UtcNow.Ticks;
            bool result = true;
			bool dummy;
			int waitBefore = 0;
            byte[] imagesBuffer = proxyAccess.ExchangeDataCompressed(XmlConvert.ToString(m_SessionId), m_User, m_Password,
							ms != null ? ms.ToArray() : null, m_LastRequestDuration, true,
							out notFinishedYet, out dummy, out waitBefore, out dummy, out result, out dummy);

			m_LastRequestDuration = DateTime.UtcNow.Ticks - startTick;

			if (imagesBuffer != null)
			{
				VariableImageList images = new VariableImageList();
				using (BinaryReader br = new BinaryReader(new MemoryStream(imagesBuffer)))
				{
					images.Read(br, true);
				}
				m_Device.AlvoTixDataStorage.SetVariables(images, m_RemoteVersion);
			}

			if (m_SuggestedWaitAfterRequest != -1)				// m_SuggestedWaitAfterRequest from FindConnectionParameters may have
				Thread.Sleep((int)m_SuggestedWaitAfterRequest);	// been computed
			else
				Thread.Sleep(waitBefore);

			if (!result)
				throw new ApplicationException("ExchangeData returned error.");

			return result;
		}

		/// <summary>
		/// Tries each URL in list order and stops at the first one whose parameter exchange returns
		/// a response, recording it in m_CurrentProxyUri. Errors inside ExchangeParameters are
		/// swallowed there, so an unreachable URL usually yields false and the loop moves on
		/// without the 2 s pause. If no URL answers, the method waits 3 s and throws the last
		/// exception, or an ArgumentException. Execute ignores the returned array.
		/// </summary>
		private string[] FindConnectionParameters(AlvoTixProxyAccess proxyAccess)
		{ 
			Exception lastEx = null;

			string[] requestedInBuffer = new string[]{"DefaultChunkSize",
													"ProxyRefreshDelay",
													"ProxyCommTimeout"};

			// m_RequestTimeout is in seconds and Timeout in milliseconds. A value outside 1–180 s
			// falls back to 120 s. For example, 0 gives 0 ms, which becomes 120000, and 200 gives
			// 200000, which also becomes 120000.
			proxyAccess.Timeout = 1000 * m_RequestTimeout;
			if (proxyAccess.Timeout < 1000 || proxyAccess.Timeout > 180000)
			{
				proxyAccess.Timeout = 120000;
				WriteMessageToLog(LogSeverityInfo, "FindConnParam: m_RequestTimeout out of range 1..180s");
			}

			foreach (string uri in m_ProxyUrls)
			{
				try
				{
					proxyAccess.Url = uri;

                    WriteMessageToLog(LogSeverityInfo, "FindConnParam: Trying '" + uri + "'");

					if (ProccessTrafficParameters(proxyAccess, m_ProxyCanSetTrafficParameters, true))
					{
						m_CurrentProxyUri = new Uri(uri);
						return new string[]{""};
					}
				}
				catch (Exception ex)
				{
					lastEx = ex;

					// Stop during the URL search ends it with an exception instead of trying the
					// remaining URLs.
					if (!m_Running)
						throw new Exception("Thread stopped in FindConnectionParameters");

					Thread.Sleep(2000);
				}
			}

			Thread.Sleep(3000);

			if (lastEx != null)
				throw lastEx;

            throw new ArgumentException("Proxy execute should not be here.");
		}

		/// <summary>
		/// Publishes the connection state as an ordinary Int64 variable under a fixed GUID, marked
		/// NowAndGood. Other parts of the device can then read it like any other value.
		/// </summary>
		private void SetStatusVariable(long how)
		{
			if (m_Device != null)
			{
				VariableImageList images = new VariableImageList();
				images.AddVariable(new VariableImage(VariablesStorage.ALVOTIX_PROXY_STATUS_GUID, how, VariableType.Int64, ValueAttributes.NowAndGood));
				m_Device.AlvoTixDataStorage.SetVariables(images, m_RemoteVersion);
			}
		}

        /// <summary>
        /// Polls the proxy for changed values and applies them to the data storage.
        /// </summary>
        /// <param name="proxyAccess"></param>
		private void ReceiveSetData(AlvoTixProxyAccess proxyAccess)
		{
		    // Repeats while the proxy reports more changed values. It sleeps oneMore milliseconds
		    // only after a buffer arrived, so a reply with isAny set and no buffer is polled again
		    // without delay.
		    bool isAny;
			do
			{
				bool ok;
				bool dummy;
				int oneMore;

				byte[] imagesBuffer = proxyAccess.GetChangedValues(
						XmlConvert.ToString(m_SessionId), m_User, m_Password, out isAny, out ok, out oneMore, out dummy);

				if (imagesBuffer != null)
				{
					VariableImageList images = new VariableImageList();
					using (BinaryReader br = new BinaryReader(new MemoryStream(imagesBuffer)))
					{
						images.Read(br, true);
					}
					m_Device.AlvoTixDataStorage.SetVariables(images, m_RemoteVersion);

					Thread.Sleep(oneMore);
				}
			}
			while (isAny);
		}

		/// <summary>
		/// Same chunking and halving as ExchangeData, but each chunk goes out through
		/// SetDataValuesCompressed and no values are read back. The method throws if the proxy
		/// reports failure for a chunk; chunks sent before it stay sent.
		/// </summary>
		private void CreateAndSendData(AlvoTixProxyAccess proxyAccess, ArrayList allItems)
		{
			VariableImageList images = new VariableImageList();

			DateTime startTime = DateTime.UtcNow;
			long startTick = startTime.Ticks;
			int idx = 0;
			for (int i = 0; i < allItems.Count; i++)
			{
				images.AddVariable(new VariableImage((allItems[i] as VariableItem).EngineVariable));
				if (images.Count >= m_ImageChunkSize || i == allItems.Count - 1)
				{
					// with big TCP packets (2000) from server : use small chunks ;
					// with small chunks : use big TCP packets
					using (MemoryStream ms = new MemoryStream())
					{
						using (GZipStream gzipStream = new GZipStream(ms, CompressionMode.Compress, true))
						{
							using (BinaryWriter bw = new BinaryWriter(gzipStream))
							{
								images.Send(bw, true);
								if (ms.Length > m_MaxArrayLength && m_ImageChunkSize > 1)
								{
									m_ImageChunkSize = m_ImageChunkSize / 2;
									i = idx;
									images = new VariableImageList();
									continue;
								}
								bw.Flush();
							}
						}

						DateTime sendDataStartTime = DateTime.UtcNow;
						long sendDataStartTick = sendDataStartTime.Ticks;

                        bool result;
                        bool dummy;
                        int waitFor;

						proxyAccess.SetDataValuesCompressed(
							XmlConvert.ToString(m_SessionId), m_User, m_Password,
							ms.ToArray(),
							m_LastRequestDuration,
							true, out result, out dummy, out waitFor, out dummy);

						m_LastRequestDuration = DateTime.UtcNow.Ticks - sendDataStartTick;

						if (m_SuggestedWaitAfterRequest != -1)				// m_SuggestedWaitAfterRequest from FindConnectionParameters may have
							Thread.Sleep((int)m_SuggestedWaitAfterRequest);	// been computed
						else
							Thread.Sleep(waitFor);

						if (!result)
							throw new ApplicationException("SetDataValues returned error.");

						// Remembers the last item of the chunk just sent. A later halving restarts
						// at the item after it.
						idx = i;

					}

					if (!m_Running)
						break;

					images = new VariableImageList();
				}
			}

			m_LastSendAllValuesDuration = DateTime.UtcNow.Ticks - startTick;
		}

		/// <summary>
		/// Creates the runtime mirror with refresh rate, request timeout, device name, GUID and
		/// save time. It also sends the RtVersion, Location and LocalProjectTime pairs, whose
		/// values come from the entry assembly version and the device configuration. On success it
		/// publishes status 1 and returns descriptions of all engine variables matching
		/// m_TypeOfVariablesToSend.
		/// </summary>
		private VariableDescriptionList RegisterAllData(AlvoTixProxyAccess proxyAccess)
		{
			bool isRuntimeCreated;
			bool hasChanged;
			int wait;
			bool proxyCanSetTrafficParameters;

			string[] inputs = new string[]{ "RtVersion", "Location", "LocalProjectTime", };
			string[] desiredOutputs = new string[] { Assembly.GetEntryAssembly().GetName().Version.ToString(),
                m_Device.AlvoTixDeviceConfiguration.Properties.Location, m_Device.AlvoTixDeviceConfiguration.RTC.ToString()};

            WriteMessageToLog(LogSeverityDiagnostic, "RegisterAllData: Creating runtime mirror");

			proxyAccess.CreateRuntimeMirror(XmlConvert.ToString(m_SessionId), m_User, m_Password, m_RefreshRate, true 
                ,m_RequestTimeout, true
				, 0, true
            , 7, true
            , 0, true
            , 0, true
				, m_Device.AlvoTixDeviceConfiguration.Properties.Name,
			    XmlConvert.ToString(m_Device.AlvoTixDeviceConfiguration.Properties.GUID), m_Device.AlvoTixDeviceConfiguration.Properties.SaveTime
                                                                                            , true, inputs, desiredOutputs,
			    out isRuntimeCreated, out hasChanged, out wait,
			    out hasChanged, out proxyCanSetTrafficParameters, out hasChanged);

			// The local proxyCanSetTrafficParameters only steers the decision below;
			// m_ProxyCanSetTrafficParameters keeps its configured value.
			if (isRuntimeCreated)
			{
                WriteMessageToLog(LogSeverityTrace, "RegisterAllData: Created succesfully");
                SetStatusVariable(1);

				VariableDescriptionList variableDescriptions = new VariableDescriptionList(m_RemoteVersion);
                variableDescriptions.AddAllDescriptions(m_TypeOfVariablesToSend, m_Device.InternalDataStore.EvalEngine.Variables);

                // Descriptions are registered up front only in full mode, when the proxy returned
                // wait 0 and said it cannot set traffic parameters. Otherwise full mode registers
                // only what GetRequestedAndExpiredVariables finds. Simple mode sends descriptions
                // with each value chunk.
                if (wait == 0 && proxyCanSetTrafficParameters == false && m_SimpleMode == false)
				    RegisterVariables(variableDescriptions, proxyAccess, true);

				return variableDescriptions;
			}
			else
			{
				WriteMessageToLog(LogSeverityHigh, "RegisterAllData: Create failed");

                // wait == -1 is how the proxy signals rejected credentials. Any other failed
                // creation returns null.
                if (wait == -1)
					throw new InvalidCredentialsException();

				return null;
			}
		}

		/// <summary>
		/// Sends the descriptions in gzip chunks of m_DescriptionChunkSize. After each chunk it
		/// sleeps the proxy's waitFor; m_SuggestedWaitAfterRequest is not applied here. An empty
		/// list sends nothing. A chunk size of 0 or less sends one description per chunk, because
		/// Count &gt;= size is already true after the first add.
		/// </summary>
		private void RegisterVariables(VariableDescriptionList wholeList, AlvoTixProxyAccess proxyAccess, bool sendTrafficParameters)
		{
			bool ok;
			bool dummy;
            
			VariableDescriptionList chunk = new VariableDescriptionList(m_RemoteVersion);
			for (int i = 0; i < wholeList.Count; i++)
			{
				chunk.AddDescription(wholeList[i]);
				if (chunk.Count >= m_DescriptionChunkSize || i == wholeList.Count - 1)
				{
					using (MemoryStream ms = new MemoryStream())
					{
						using (GZipStream gzipStream = new GZipStream(ms, CompressionMode.Compress, true))
						{
							using (BinaryWriter bw = new BinaryWriter(gzipStream))
							{
								chunk.Send(bw);
								bw.Flush();
							}
						}

						int waitFor = 0;

						long dStartTick = DateTime.UtcNow.Ticks;
						
                        WriteMessageToLog(LogSeverityTrace, "RegisterVariables: Processing next chunk");

						proxyAccess.SetDescriptionsCompressed(
							XmlConvert.ToString(m_SessionId), m_User, m_Password,
							ms.ToArray(),
							m_LastRequestDuration,
							true, out ok, out dummy, out waitFor, out dummy);

						m_LastRequestDuration = DateTime.UtcNow.Ticks - dStartTick;

						Thread.Sleep(waitFor);

						// A parameter exchange between chunks can change m_DescriptionChunkSize,
						// which then applies to the following chunks.
						if (sendTrafficParameters)
						{
							ProccessTrafficParameters(proxyAccess, m_ProxyCanSetTrafficParameters, false);
						}

						// A rejected chunk stops registration without throwing; the remaining
						// descriptions are not sent.
						if (!ok)
						{
							WriteMessageToLog(LogSeverityHigh, "RegisterVariables: Failed to set description.");
							break;
						}

						if (!m_Running)
							break;
					}

					chunk = new VariableDescriptionList(m_RemoteVersion);
				}
			}
		}

		private void RegisterRequestedVariables(List<Guid> requestedVariables)
		{
			if (requestedVariables != null)
			{
				VariableDescriptionList descriptions = new VariableDescriptionList(m_RemoteVersion);

				foreach (Guid id in requestedVariables)
				{
					VariableItem varItem = m_Device.InternalDataStore.EvalEngine.Variables[id];
					if (varItem != null)
						descriptions.AddDescription(new VariableDescription(m_RemoteVersion, id, varItem.EngineVariable.Name, varItem.VariableNamePrefix, varItem.EngineVariable.Unit,
							VariableType.Scada));
				}
            }

		}

		/// <summary>
		/// Runs the proxy's ExchangeParameters with a quarter of the current timeout, for example
		/// 30000 ms out of 120000, and restores the timeout on both paths. Returns null after a
		/// failure unless throwException is set.
		/// </summary>
		private string[] ExchangeParameters(AlvoTixProxyAccess proxyAccess, string[] inputs, string[] desiredOutputs, bool throwException)
		{
			string[] resultOutputs = null;
            WriteMessageToLog(LogSeverityInfo, "ExchangeParameters - comm timeout " + proxyAccess.Timeout);

			int ttu = proxyAccess.Timeout;
			try
			{
                proxyAccess.Timeout = proxyAccess.Timeout / 4;

				resultOutputs = proxyAccess.ExchangeParameters(XmlConvert.ToString(m_SessionId), m_User, m_Password, inputs, desiredOutputs);
			}
			catch (Exception proxyAccessException)
			{
				proxyAccess.Timeout = ttu;
				WriteMessageToLog(LogSeverityInfo, "ExchangeParameters - Exception\n" + proxyAccessException.ToString());

				if (throwException)
					throw proxyAccessException;
			}
			proxyAccess.Timeout = ttu;
            WriteMessageToLog(LogSeverityInfo, "ExchangeParameters - done");

			return resultOutputs;
		}

		/// <summary>
		/// Logs the current call chain, sends the last request and full-send durations in ticks,
		/// and asks for a suggested chunk size and wait. The reply is read as alternating
		/// name/value entries. Suggestions are applied only when setIt is true. The return value
		/// shows only whether the proxy answered, and FindConnectionParameters relies on that.
		/// </summary>
		private bool ProccessTrafficParameters(AlvoTixProxyAccess proxyAccess, bool setIt, bool initial)
		{
            System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
            System.Diagnostics.StackFrame[] frames = stackTrace.GetFrames();
            string[] inputs = new string[] { "LastRequestDuration", m_LastRequestDuration.ToString(), 
                                   "LastSendAllValuesDuration", m_LastSendAllValuesDuration.ToString()};
            string[] desiredOutputs = new string[] { "SuggestedChunkSize", 
                                                     "SuggestedWaitAfterRequest" };

            string stackTop = "";
            // Frame 0 is this method, so the logged chain runs from here outward to the thread
            // entry.
            for (int i = 0; i < frames.Length; i++)
                stackTop += "-> " + frames[i].GetMethod().Name;
            WriteMessageToLog(LogSeverityInfo, "ProcessTrafficParameters " + stackTop);

			string[] result = ExchangeParameters(proxyAccess, inputs, desiredOutputs, false);

			if (setIt && result != null)
			{
                // Initial values are applied first, so a SuggestedChunkSize in the same reply
                // overrides DefaultChunkSize.
                if (initial)
                    GetInitialParameters(result);

                for (int i = 0; i < result.Length; i += 2)
                {
                    switch (result[i])
                    {
                        case "SuggestedChunkSize":
                            try
                            {
                                // One value sets both the description and the image chunk size. An
                                // unparsable value, or a missing value at the end of an odd-length
                                // reply, is caught and ignored.
                                m_DescriptionChunkSize = m_ImageChunkSize = XmlConvert.ToInt32(result[i + 1]);
                            }
                            catch { }
                            break;
                        case "SuggestedWaitAfterRequest":
                            try
                            {
                                // Seconds to milliseconds: "0.25" becomes 250. After this, every
                                // exchange sleeps this long instead of using the proxy's
                                // per-request hint.
                                m_SuggestedWaitAfterRequest = (long)(XmlConvert.ToDouble(result[i + 1]) * 1000);
                            }
                            catch { }
                            break;
                    }
                }
			}
            WriteMessageToLog(LogSeverityInfo, "ProcessTrafficParameters - End");
			return result != null;
        }

        /// <summary>
        /// Applies the defaults the proxy returns on the first connection. ProxyCommTimeout only
        /// takes effect at the next reconnect, when FindConnectionParameters sets the client
        /// timeout. ProxyRefreshDelay replaces the refresh rate without the constructor's minimum
        /// of 1.
        /// </summary>
        private void GetInitialParameters(string[] exchangeParamsResponse)
        {
            if (exchangeParamsResponse != null)
            {
                for (int i = 0; i < exchangeParamsResponse.Length; i += 2)
                {
                    switch (exchangeParamsResponse[i])
                    {
                        case "DefaultChunkSize":
                            try
                            {
                                m_DescriptionChunkSize = m_ImageChunkSize = XmlConvert.ToInt32(exchangeParamsResponse[i + 1]);
                            }
                            catch { }
                            break;
                        case "ProxyRefreshDelay":
                            try
                            {
                                m_RefreshRate = XmlConvert.ToInt32(exchangeParamsResponse[i + 1]);
                            }
                            catch { }
                            break;
                        case "ProxyCommTimeout":
                            try
                            {
                                m_RequestTimeout = XmlConvert.ToInt32(exchangeParamsResponse[i + 1]);
                            }
                            catch { }
                            break;
                    }
                }
            }
        }

		/// <summary>
		/// Sends one chunk per call, starting at m_LastSentVariableIndex. Each chunk holds up to
		/// m_SimpleModeChunkSize images plus their descriptions, and the proxy keeps them for
		/// m_SimpleModeTimeToLive. With chunk size 1 and three items, successive calls send items
		/// 0, 1 and 2, then wrap to 0. With larger chunks, the next call starts at the last item of
		/// the chunk just sent. Errors while sending the chunk are swallowed; errors in the
		/// follow-up empty exchange propagate to Execute.
		/// </summary>
		private bool ExchangeDataSimple(AlvoTixProxyAccess proxyAccess, ArrayList allItems, VariableDescriptionList variableDescriptions)
		{
			bool isLoopReconnect = true;    // enter the outer cycle
			bool allSent = false;          // enter the inner cycle

			VariableImageList images = new VariableImageList();
			VariableDescriptionList descriptions = new VariableDescriptionList(m_RemoteVersion);

			// outer cycle - try to send chunks until one returns 0 notFinishedYet
			DateTime startTime = DateTime.UtcNow;
			long startDataExchangeTick = startTime.Ticks;

			int idx = 0;
			bool scheduleIn = true;
			int i;

			do
			{
				// inner cycle - try to send all images in chunks
				if (!allSent)
				{
					// The index can run past the end when items were removed or after the final
					// increment, so it restarts at the first item.
					if (m_LastSentVariableIndex >= allItems.Count)
						m_LastSentVariableIndex = 0;

					for (i = m_LastSentVariableIndex; i < allItems.Count; i++)
					{
						if (!allSent)
						{
							VariableItem varItem = allItems[i] as VariableItem;
							images.AddVariable(new VariableImage(varItem.EngineVariable));
							descriptions.AddDescription(variableDescriptions[varItem.AccessGUID]);

							if (images.Count >= m_SimpleModeChunkSize || i == allItems.Count - 1)
							{
								// with big TCP packets (2000) from server : use small chunks ;
								// with small chunks : use big TCP packets
								MemoryStream ms = new MemoryStream();
								MemoryStream msDesc = new MemoryStream();

								try
								{
									using (GZipStream gzipStreamValues = new GZipStream(msDesc, CompressionMode.Compress, true))
									{
										using (BinaryWriter bwValues = new BinaryWriter(gzipStreamValues))
										{
											images.Send(bwValues, true);
											// Halving works as in ExchangeData, except that the
											// finally block still closes both streams before the
											// loop resumes at idx + 1.
											if (msDesc.Length > m_MaxArrayLength && m_SimpleModeChunkSize > 1)
											{
												m_SimpleModeChunkSize = m_SimpleModeChunkSize / 2;
												i = idx;
												images = new VariableImageList();
												continue;
											}
											bwValues.Flush();
										}
									}

									using (GZipStream gzipStreamDesc = new GZipStream(ms, CompressionMode.Compress, true))
									{
										using (BinaryWriter bwDesc = new BinaryWriter(gzipStreamDesc))
										{
											descriptions.Send(bwDesc);
											bwDesc.Flush();
										}
									}

									scheduleIn = DoExchangeDescriptionsAndValues(proxyAccess, ms, msDesc, out isLoopReconnect);
									idx = i;
								}
								catch
								{ }
								finally
								{
									msDesc.Close();
									ms.Close();
								}
								// Leaves the for loop after the first chunk is sent. This is what
								// limits each call to one chunk.
								break;
							}
						}

						// Reached only for items added without sending, so after the break the
						// index holds the item before the sent one. The increment below then sets
						// the start of the next call.
						m_LastSentVariableIndex = i;
					}

					allSent = true;
					m_LastSentVariableIndex++;

					m_LastSendAllValuesDuration = DateTime.UtcNow.Ticks - startDataExchangeTick;
				}

				// when the server returns allSent:
				// - do exchange with ms == null
				if (isLoopReconnect)
				{
					// Like ExchangeData, the do-while body runs once, because allSent becomes true
					// in the first iteration. This empty exchange happens when the proxy reported
					// more data pending, or when no chunk exchange completed.
					scheduleIn = DoExchangeDescriptionsAndValues(proxyAccess, null, null, out isLoopReconnect);
				}
			}
			// outer cycle - try to send chunks until one returns 0 notFinishedYet
			while (m_Running && isLoopReconnect && !allSent && scheduleIn != false);

			return scheduleIn;
		}

		/// <summary>
		/// The simple-mode counterpart of DoExchangeValues: it sends value and description buffers
		/// together, plus m_SimpleModeTimeToLive. It applies any returned values, sleeps per the
		/// suggested wait or waitBefore, and throws if the proxy reports failure, so a normal
		/// return is true.
		/// </summary>
		private bool DoExchangeDescriptionsAndValues(AlvoTixProxyAccess proxyAccess, MemoryStream imagesMemoryStream, MemoryStream descriptionsMemoryStream, out bool notFinishedYet)
		{
			long startTick = DateTime.UtcNow.Ticks;
			bool result = true;
			bool dummy;
			int waitBefore = 0;
			int ignoredValue;
			byte[] imagesBuffer = proxyAccess.ExchangeVariablesDescriptionsAndValuesCompressed(XmlConvert.ToString(m_SessionId), m_User, m_Password,
							imagesMemoryStream != null ? imagesMemoryStream.ToArray() : null, descriptionsMemoryStream != null ? descriptionsMemoryStream.ToArray() : null,
							m_SimpleModeTimeToLive, true, m_LastRequestDuration, true,
							out notFinishedYet, out dummy, out waitBefore, out dummy, out ignoredValue, out dummy, out result, out dummy);

			m_LastRequestDuration = DateTime.UtcNow.Ticks - startTick;

			if (imagesBuffer != null)
			{
				VariableImageList images = new VariableImageList();
				using (BinaryReader br = new BinaryReader(new MemoryStream(imagesBuffer)))
				{
					images.Read(br, true);
				}
				m_Device.AlvoTixDataStorage.SetVariables(images, m_RemoteVersion);
			}

			if (m_SuggestedWaitAfterRequest != -1)				// m_SuggestedWaitAfterRequest from FindConnectionParameters may have
				Thread.Sleep((int)m_SuggestedWaitAfterRequest);	// been computed
			else
				Thread.Sleep(waitBefore);

			if (!result)
				throw new ApplicationException("ExchangeDescriptionsAndValues returned error.");

			return result;
		}


        /// <summary>
        /// Uploads the LCD menu file to the current proxy
        /// </summary>
        public void UploadFile()
        {
            string fileName = GetLCDMenuFileName();
            // Files over the size limit are skipped without error. The caller then records the
            // write time as if the file had been uploaded.
            if (File.Exists(fileName) && TorsaRixAccess.FileDataBuffer.GetFileSize(fileName) / 1024 <= m_MaxSentFileSize)
            {
                // Builds the put-file URL on the same scheme, host and port as the current proxy.
                // The path holds the part of the device name before the first U+0001 character and
                // the file name; user, password and FileId travel as query parameters. Every value
                // is URL-encoded. m_CurrentProxyUri must be set, so this runs only after a
                // successful connection.
                HttpWebRequest req = WebRequest.Create(
                    string.Format("{7}://{0}:{1}/put-file/{2}/{3}?User={4}&Password={5}&FileId={6}",
                                    m_CurrentProxyUri.Host,
                                    m_CurrentProxyUri.Port,
                                    HttpUtility.UrlEncode(m_Device.AlvoTixDeviceConfiguration.Properties.Name.Split('\u0001')[0]),
                                    HttpUtility.UrlEncode(Path.GetFileName(fileName)),
                                    HttpUtility.UrlEncode(m_User),
                                    HttpUtility.UrlEncode(m_Password),
                                    HttpUtility.UrlEncode("LCDMenu"),
                                    m_CurrentProxyUri.Scheme)
                    ) as HttpWebRequest;
                // Sends the body without first waiting for an HTTP 100 Continue reply.
                req.ServicePoint.Expect100Continue = false;
                GetResponse(req, fileName);
            }
        }

        private static string GetResponse(HttpWebRequest req, string fileName)
        {
            // The whole file is read into memory and sent as one POST body with an exact
            // Content-Length. UploadFile ignores the returned text.
            byte[] rawFile = File.ReadAllBytes(fileName);

            req.Method = "POST";
            req.ContentType = "text/raw";
            req.ContentLength = rawFile.Length;

            Stream reqStream = null;
            string strRes = "";
            // Every failure, whether on the request or the response, is passed on to the caller,
            // so UploadFile throws on network and server errors.
            try
            {
                reqStream = req.GetRequestStream();
                reqStream.Write(rawFile, 0, rawFile.Length);
                reqStream.Close();

            using (WebResponse resp = req.GetResponse())
            {
                using (MemoryStream ms = new MemoryStream())
                {
                        long len = resp.ContentLength;
                        byte[] buffer = new byte[2048];
                        int total = 0;
                    using (Stream respStream = resp.GetResponseStream())
                    {
                            // The read stops when ContentLength bytes have been received or the
                            // stream ends. If the length is -1 (unknown), nothing is read and an
                            // empty string is returned.
                            while (total < len)
                            {
                                int count = respStream.Read(buffer, 0, 2048);
                                if (count <= 0)
                                    break;
                                total += count;
                                ms.Write(buffer, 0, count);
                            }
                        }

                        strRes = Encoding.UTF8.GetString(ms.ToArray());
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return strRes;
        }

		/// <summary>
		/// Looks for lcd_menu.config in the directory of the executing assembly. Among the children
		/// of appSettings, it returns the value of the first node whose key attribute is
		/// LCD_MENU_PATH. The path is returned as written, and "" when the config file or key is
		/// absent.
		/// </summary>
		private static string GetLCDMenuFileName()
		{
			string fileName = String.Format("{0}{1}{2}",
					Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath).TrimEnd(Path.DirectorySeparatorChar),
					Path.DirectorySeparatorChar, "lcd_menu.config");

			if (File.Exists(fileName))
			{
				XmlDocument doc = new XmlDocument();
				// With no resolver, external DTDs and entities referenced by the config are not
				// fetched.
				doc.XmlResolver = null;
				doc.Load(fileName);
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    if (node.Name == "appSettings")
                        foreach (XmlNode node1 in node.ChildNodes)
                        {
					if (node1.Attributes != null && node1.Attributes["key"] != null && node1.Attributes["key"].Value == "LCD_MENU_PATH")
						return node1.Attributes["value"].Value;
				}
                }           
			}

			return "";
		}

		/// <summary>
		/// True when the file is missing or its UTC write time is later than the stored one. With
		/// the stored MinValue, any existing file counts as changed, and an empty path also yields
		/// true because File.Exists("") is false.
		/// </summary>
		private bool LcdMenuFileChanged(string lcdMenuFileName, DateTime lastWriteTime)
		{
			return !File.Exists(lcdMenuFileName) ||
					lastWriteTime < File.GetLastWriteTimeUtc(lcdMenuFileName);
		}

    }
}
