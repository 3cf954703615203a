using System;
using System.Xml;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.DataAccess.Server;
using RALROVO.EvaluationEngine.FBD.Platforms;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Threading;

namespace RALROVO.AlvoTix.GeneralRuntimeAccessor
{
	/// <summary>
	/// Class representing the variable data. It holds the remoting-specific data along with the dala timestamp.
	/// </summary>
	public class ValueSample
	{	
		public VariableImage mVariableImage;
		public DateTime mLastUpdate;
	
		/// <summary>
		/// Creates the instance of the value sample class.
		/// </summary>
		/// <param name="variableImage">Variable data from remoting.</param>
		/// <param name="lastUpdate">Time of the last data update.</param>
		public ValueSample(VariableImage variableImage, DateTime lastUpdate)
		{
			mVariableImage = variableImage;
			mLastUpdate = lastUpdate;
		}
	}

	/// <summary>
	/// Class representing on-demand connection to one runtime
	/// </summary>
	public class RuntimeConnection
	{
		/// <summary>
		/// Flag showing whether all variables beeing read were succesfully refreshed at least once since the start of the refresh thread
		/// </summary>
		public bool AllRefreshed
		{
			get
			{
				return mAllRefreshed;
			}
		}

		/// <summary>
		/// Flag about whether this connect has succesfully loged on the device
		/// </summary>
		public bool LoggedIn
		{
			get
			{
				return mLoggedIn;
			}
		}

		/// <summary>
		/// Flag showing the status of the connection to the runtime communication device
		/// </summary>
		public bool Connected
		{
			get
			{
				// Reports the socket state only, not the login state.
				return mSocketClient != null && mSocketClient.Connected;
			}
		}

		public DeviceRunMode RunMode
		{
			get
			{
				// mRunMode is updated only while the socket is connected, so after a disconnect it
				// holds the last mode that was read.
				if (mDeviceAccess != null)
						return mRunMode;
				else
					return DeviceRunMode.Invalid;
			}
		}

		//we have 2 locks because during refreshing we lock the devicecommunication object, and then lock on the sample values hashtable and we don't want to wait the complete cycle of refreshing to finish
		private object mCommunicationLock = new object();
		private object mValuesAccessLock = new object();

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="connection">Representation of the config xml of the connections</param>
		public RuntimeConnection(ConnectionConfig connection)
		{
			mRefreshThread = null;
			mCachedValues = new Hashtable();
			mNameGuids = new Hashtable();

			mHost = connection.Host;
			mPort = connection.Port;
			mUser = connection.Credentials.User;
			mPassword = connection.Credentials.Password;

			mRefreshPause = connection.Performance.RefreshRate;
			mMaxItemsInOneTelegram = connection.Performance.MaxItemsInOneTelegram;
			mLimitationPlatform = new DataAccess.Client.GeneralLimitationPlatform(connection);

			mReadTimeout = connection.Timeouts.Read;
			mWriteTimeout = connection.Timeouts.Write;

			mRunning = false;
			mRunMode = DeviceRunMode.Invalid;
			mAllRefreshed = false;
		}

		/// <summary>
		/// Looks at runtime valuecache to get variable state
		/// </summary>
		/// <param name="guid">unique (in 1 runtime) ID of the variable</param>
		/// <returns>ValueSample containing full request for the variable</returns>
		public ValueSample GetValue(Guid guid)
		{
			ValueCacheItem cacheItem;

			lock (mValuesAccessLock)
			{
				if ((cacheItem = this.mCachedValues[guid] as ValueCacheItem) != null)
					return cacheItem.GetValue();
			}
			return null;
		}

		/// <summary>
		/// Takes the list of variables and sets their values to the runtime also changing the data in the runtime valuecache
		/// </summary>
		/// <param name="variablesList">List of variable states to change</param>
		public void SetValue(VariableImageList variablesList, bool forceWrite)
		{
			DateTime now;
			VariableImage image;
			ValueCacheItem valueCacheItem;

			lock (mCommunicationLock)
			{
				now = DateTime.UtcNow;
				for (int index = 0; index < variablesList.Count; index++)
				{
					image = variablesList[index];

					// When forceWrite is true the cache is left unchanged and only the device
					// write happens. Otherwise the cached image is updated before the device
					// confirms the write.
					if (image != null && !forceWrite)
					{
						// This reads the cache under mCommunicationLock rather than
						// mValuesAccessLock.
						valueCacheItem = this.mCachedValues[image.GUID] as ValueCacheItem;
						if (valueCacheItem != null)
							valueCacheItem.SetNewImage(image, now);
					}
				}
				// This needs the refresh thread to have created mDeviceAccess and mSocketClient.
				// Called before StartRefresh has run, these fields are null.
				mDeviceAccess.AlvoTixDataStorage.SetVariables(variablesList, mSocketClient.ConnectedVersion);
			}
		}

		/// <summary>
		/// Used when the variable reader installer acquires a request for a variable. Adds the request to the refresh items.
		/// </summary>
		/// <param name="guid">Variable unique ID</param>
		/// <param name="valueProperties">Structure with the variable description</param>
		/// <returns>Always true</returns>
		public bool RegisterVariable(Guid guid, ValueProperties valueProperties)
		{
			lock (mValuesAccessLock)
			{
				if (!this.mCachedValues.Contains(guid))
				{
					this.mCachedValues[guid] = new ValueCacheItem(valueProperties, guid);
				}
			}
			return true;
		}

		/// <summary>
		/// Checks if this runtime contains a variable with given name.
		/// </summary>
		/// <param name="variableName">Variable name to check presence</param>
		/// <returns>True if present</returns>
		public bool HasVariable(string variableName)
		{
			lock (mValuesAccessLock)
			{
				// Unresolved names map to Guid.Empty, so they report true only if a cache entry
				// for Guid.Empty exists.
				if (mNameGuids[variableName] != null)
				{
					return this.mCachedValues.ContainsKey((Guid)mNameGuids[variableName]);
				}
			}
			return false;
		}

		/// <summary>
		/// Checks if this runtime contains a request with given variable id.
		/// </summary>
		/// <param name="variableGuid">Variable id to check presence</param>
		/// <returns>True if present</returns>
		public bool HasVariable(Guid variableGuid)
		{
			lock (mValuesAccessLock)
			{
				return this.mCachedValues.ContainsKey(variableGuid);
			}
		}

		/// <summary>
		/// Looks in the name-GUIDs mapping and returns the mapping
		/// </summary>
		/// <param name="variableName">Name of variable to look up</param>
		/// <returns>ID of the variable, empty if not resolved</returns>
		public Guid GetVariableGuid(string variableName)
		{
			if (mNameGuids.ContainsKey(variableName))
			{
				return (Guid)mNameGuids[variableName];
			}

			return Guid.Empty;
		}

		/// <summary>
		/// Adds the variable name to the name-id mapping, to be resolved after the next login
		/// </summary>
		/// <param name="variableName">Name of the variable</param>
		/// <returns>False if the name was already requested</returns>
		public bool AddGuidRequest(string variableName)
		{
			try
			{
				// Hashtable.Add throws on a duplicate key, and that exception is what makes this
				// method return false for a name that was already requested.
				mNameGuids.Add(variableName, Guid.Empty);
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Starts the refresh thread
		/// </summary>
		/// <returns>True if started, false in case of trying to run multiple instances</returns>
		public bool StartRefresh()
		{
			if (!mRunning)
			{
				// The check and the set are not atomic, so concurrent callers could both start a
				// thread.
				mRunning = true;
				mRefreshThread = new Thread(new ThreadStart(this.ExecuteRefresh));
				mRefreshThread.Name = "Runtime connection refresh thread.";
				mRefreshThread.Start();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sets the request for the refresh thread to stop
		/// </summary>
		public void SetStopRequest()
		{
			mRunning = false;
		}

		/// <summary>
		/// Stops the thread
		/// </summary>
		/// <param name="timeout">Time to wait for successful thread ending</param>
		/// <returns>True if the stop finished before timeout, false otherwise</returns>
		public bool WaitToStop(TimeSpan timeout)
		{
			// Returns true without waiting if the thread has not yet created its socket client.
			if (mRefreshThread != null && mSocketClient != null)
			{
				// Closing the socket after the join, even on a timeout, unblocks a thread that is
				// stuck in a socket call.
				bool retValue = mRefreshThread.Join((int)timeout.TotalMilliseconds);
				mSocketClient.Close();
				return retValue;
			}
			return true;
		}


		/// <summary>
		/// Private function to get the list of IDs to refresh. Only the IDs of values that have not expired are returned
		/// </summary>
		/// <returns>List of IDs to refresh</returns>
		private Guid[] GetGuidsToRetrieve()
		{
			ArrayList guids = new ArrayList();
			DateTime now;
			lock (mValuesAccessLock)
			{
				now = DateTime.UtcNow;
				foreach (ValueCacheItem cacheItem in this.mCachedValues.Values)
				{
					// Items whose deadline has passed stay in the cache but are no longer fetched.
					// A later GetValue revives them, and they return the last stored image until
					// the next cycle.
					if (cacheItem.AbsoluteExpiration >= now)
						guids.Add(cacheItem.VariableGuid);
				}
			}
			return guids.ToArray(typeof(Guid)) as Guid[];
		}


		/// <summary>
		/// Thread main execution function. First it connects the socket client, and logins in the runtime. Then it ran in loop trying to acquire all values from the list obtained from another internal function. 
		/// </summary>
		private void ExecuteRefresh()
		{
			mSocketClient = new SocketClient(mHost, mPort);
			mDeviceAccess = new DeviceAccess(mSocketClient);
			mSocketClient.ConnectedPlatform = mLimitationPlatform;
			mSocketClient.ReadTimeout = mReadTimeout;
			mSocketClient.WriteTimeout = mWriteTimeout;
			bool error = false;

			while (mRunning)
			{
				try
				{
					// After a failed login the socket is closed, so the next pass reconnects and
					// tries the login again.
					if (error)
					{
						if (mSocketClient.Connected)
							mSocketClient.Close();
						Thread.Sleep(500);
					}
					if (mSocketClient.Connected)
					{
						mRunMode = mDeviceAccess.AlvoTixDeviceConfiguration.RunMode;
						Guid[] guidsToRefresh = GetGuidsToRetrieve();

						if (guidsToRefresh != null && guidsToRefresh.Length > 0)
						{
							RefreshVariables(guidsToRefresh);
							// After a refresh pass the loop goes straight to the next cycle and
							// skips the trailing sleep, because RefreshVariables has already
							// paused after each batch.
							continue;
						}
					}
					else
					{
						mSocketClient.Connect(false);

						if (!mSocketClient.Connected)
						{
							// Retries a failed connect every 500 ms for up to 100 tries (50 s),
							// checking the stop flag each time so that a stop request ends the
							// wait within about half a second.
							for (int index = 0; index < 100; index++)
							{
								Thread.Sleep(500);//in this case the reconnect is indepedent of the mRefreshPause. This way if you shut down the runtime in up to 50 s the connection is established again
								if (!mRunning)
									break;
							}
						}
						else
						{
							LoginResult loginResult = null;

							lock (this.mCommunicationLock)
							{
								loginResult = mDeviceAccess.AlvoTixDeviceConfiguration.Login(mSocketClient.ConnectedPlatform.Capabilities.OnlySimplifiedLoginAvailable ? LoginAlgorithm.Simple : LoginAlgorithm.PublicKeyAlgorithm, mUser, mPassword);
							}

							error = !loginResult.Success;
							this.mLoggedIn = !error;
							// Names are resolved only after a successful login and only while some
							// name is still unresolved (mapped to Guid.Empty). Every requested
							// name is sent again, including ones already resolved.
							if (loginResult.Success && mNameGuids.ContainsValue(Guid.Empty) && !mLimitationPlatform.Capabilities.OnlySimplifiedLoginAvailable)
							{
								string[] variableNames = new string[mNameGuids.Count];
								int index = 0;
								foreach (DictionaryEntry item in mNameGuids)
								{
									variableNames[index] = item.Key as string;
									index++;
								}
								try
								{
									VariableDescriptionList descriptionsList = mDeviceAccess.AlvoTixDataStorage.GetDescriptionsByName(variableNames);

									foreach (VariableDescription description in descriptionsList)
									{
										// The CompleteName returned by the runtime is used as the
										// key, so a name that differs from the requested string is
										// added as a new entry instead of replacing the Guid.Empty
										// one.
										mNameGuids[description.CompleteName] = description.GUID;
										// Resolved names are registered with a fixed 60 s refresh
										// expiration.
										this.RegisterVariable(description.GUID, new ValueProperties(description.CompleteName, TimeSpan.FromSeconds(60)));
									}
								}
								catch
								{ }
							}
						}
					}
					Thread.Sleep((int)mRefreshPause.TotalMilliseconds);
				}
				catch (SocketClientException)
				{

				}
				catch (Exception) { }
			}
			// The socket is closed once the loop ends, whether or not WaitToStop has already
			// closed it.
			if (mSocketClient != null)
				mSocketClient.Close();
		}

		/// <summary>
		/// Looks in the list for one with given id and updates the time and the value
		/// </summary>
		/// <param name="variablesToRefresh">List of Variables to refresh</param>
		private void RefreshVariables(Guid[] variablesToRefresh)
		{
			if (variablesToRefresh != null)
			{
				int variablesCount;
				if ((variablesCount = variablesToRefresh.Length) > 0)
				{
					// The batch size is capped by the configured telegram limit. For example, 250
					// guids with a limit of 100 give reads of 100, 100 and 50, with a refresh
					// pause after each one.
					int variablesInOneCallNum = Math.Min(variablesCount, mMaxItemsInOneTelegram);
					int variablesStartIndex = 0;
					while (variablesStartIndex < variablesCount)
					{		
						VariableImageList imageValues = null; 

						int length = Math.Min(variablesInOneCallNum, variablesCount - variablesStartIndex);
						lock (mCommunicationLock)
						{
							// The whole guid array is passed with a start index and a length, so
							// only that window goes in one telegram.
							imageValues = mDeviceAccess.AlvoTixDataStorage.GetVariablesByGUIDs(variablesToRefresh, variablesStartIndex, length);
						}
						UpdateImages(imageValues);
						// The pause follows every batch as well as every idle loop, so a full
						// cycle takes roughly the number of batches times the refresh pause.
						Thread.Sleep((int)mRefreshPause.TotalMilliseconds);
						variablesStartIndex += variablesInOneCallNum;
					}

					// Set after the first complete pass and never cleared, so it stays true
					// through later disconnects.
					mAllRefreshed = true;
				}
			}
		}

		/// <summary>
		/// For every member of the returned list (values) in the acquired list looks in the cachedValues for the request and updates the imgage
		/// </summary>
		/// <param name="images">List to go through</param>
		private void UpdateImages(VariableImageList images)
		{
			DateTime currTime;
			lock (mValuesAccessLock)
			{
				currTime = DateTime.UtcNow;
				for (int index = 0; index < images.Count; index++)
				{
					VariableImage image = images[index];
					if (image != null)
					{
						ValueCacheItem valueCacheItem = this.mCachedValues[image.GUID] as ValueCacheItem;
						if (valueCacheItem != null)
							valueCacheItem.SetNewImage(image, currTime);
					}
				}
			}
		}


		/// <summary>
		/// Returns the GUIDs of variables given a list of strings. Automatically connects and logs in.
		/// </summary>
		/// <param name="loginMethod">login method for the runtime</param>
		/// <param name="host">ip address</param>
		/// <param name="port">port</param>
		/// <param name="userName">user name</param>
		/// <param name="password">password</param>
		/// <param name="variableNames">variable names to look for</param>
		/// <returns></returns>
		public static Guid[] GetGuidsFromNames(LoginAlgorithm loginMethod, string host, int port, string userName, string password, string[] variableNames)
		{
			SocketClient socketClient = new SocketClient(host, port);
			DeviceAccess deviceAccess = new DeviceAccess(socketClient);
			// Null is returned on a failed connect, a failed login, a null list or any exception.
			Guid[] retValue = null;
			try
			{
				socketClient.Connect(false);
				if (socketClient.Connected && deviceAccess.AlvoTixDeviceConfiguration.Login(loginMethod, userName, password).Success)
				{
					VariableDescriptionList descriptionsList = deviceAccess.AlvoTixDataStorage.GetDescriptionsByName(variableNames);
					if (descriptionsList != null)
					{
						retValue = new Guid[variableNames.Length];
						foreach (VariableDescription description in descriptionsList)
						{
							// The name is rebuilt as NamePrefix + "." + Name and matched exactly.
							// Names that are not found leave Guid.Empty in their slot.
							string fullName = description.NamePrefix + "." + description.Name;
							for (int index = 0; index < variableNames.Length; index++)
							{
								if (variableNames[index] == fullName)
									retValue[index] = description.GUID;
							}
						}
					}
				}
			}
			catch { }
			finally
			{
				// The socket is closed on every path, including a failed connect.
				socketClient.Close();
			}
			return retValue;
		}


		/// <summary>
		/// Returns the list of variable descriptions. Automatically connects and logs in.
		/// </summary>
		/// <param name="loginMethod">login method of the runtime</param>
		/// <param name="host">ip address</param>
		/// <param name="port">port</param>
		/// <param name="userName">user name</param>
		/// <param name="password">password</param>
		/// <returns></returns>
		public static VariableDescriptionList GetVariableList(LoginAlgorithm loginMethod, string host, int port, string userName, string password)
		{
			SocketClient socketClient = new SocketClient(host, port);
			DeviceAccess deviceAccess = new DeviceAccess(socketClient);
			// Null is returned on a failed connect, a failed login or any exception.
			VariableDescriptionList retValue = null;
			try
			{
				socketClient.Connect(false);
				if (socketClient.Connected && deviceAccess.AlvoTixDeviceConfiguration.Login(loginMethod, userName, password).Success)
				{
					VariableDescriptionList descriptionsList = deviceAccess.AlvoTixDataStorage.ListAvailableVariables(VariableSelection.All);
					if (descriptionsList != null)
					{
						retValue = descriptionsList;
					}
				}
			}
			catch { }
			finally
			{
				socketClient.Close();
			}
			return retValue;
		}

		private bool mLoggedIn;
		private bool mAllRefreshed;

		Hashtable mCachedValues;
		Thread mRefreshThread;
		Hashtable mNameGuids;
		String mHost;
		Int32 mPort;
		String mUser;
		String mPassword;
		volatile Boolean mRunning;
		DeviceAccess mDeviceAccess;
		SocketClient mSocketClient;
		TimeSpan mRefreshPause;
		Int32 mMaxItemsInOneTelegram;
		IPlatform mLimitationPlatform;
		TimeSpan mReadTimeout;
		TimeSpan mWriteTimeout;

		DeviceRunMode mRunMode;

	}

	/// <summary>
	/// Class managing the multiple connections.
	/// </summary>
	public class ConnectionsManager
	{
		Hashtable mRuntimeConnections;
		Hashtable mIdToRuntimeMapping;
		Hashtable mNameToRuntimeMapping;
		Hashtable mNameToGuidMapping;

		/// <summary>
		/// Returns true if all are connected.
		/// </summary>
		/// <remarks>
		/// In turn calls the isConnected function in each item, which itself returns connected state in the access, not in the last read or write
		/// </remarks>
		public bool Connected
		{
			get
			{
				// With no connections this is false, not vacuously true. The same rule holds for
				// AllRefreshed and LoggedIn.
				bool allConnected = mRuntimeConnections.Count > 0;
				foreach (DictionaryEntry connection in mRuntimeConnections)
				{
					allConnected &= (connection.Value as RuntimeConnection).Connected;
				}
				return allConnected;
			}
		}

		/// <summary>
		/// Returns true if at least one is connected.
		/// </summary>
		public bool SomeConnected
		{
			get
			{
				foreach (DictionaryEntry connection in mRuntimeConnections)
				{
					if ((connection.Value as RuntimeConnection).Connected)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Returns true if all were refreshed.
		/// </summary>
		public bool AllRefreshed
		{
			get
			{
				bool allRefreshed = mRuntimeConnections.Count > 0;
				foreach (DictionaryEntry connection in mRuntimeConnections)
				{
					allRefreshed &= (connection.Value as RuntimeConnection).AllRefreshed;
				}
				return allRefreshed;
			}
		}

		/// <summary>
		/// Gets the last run mode. Actually may look weird, because it takes the last runtimes mode
		/// </summary>
		public DeviceRunMode RunMode
		{
			get
			{
				// With no connections the result is Invalid. Otherwise it is the mode of whichever
				// connection Hashtable enumeration yields last, which is not a defined order.
				DeviceRunMode runMode = mRuntimeConnections.Count > 0 ? DeviceRunMode.UnknownOrDuringConfiguration : DeviceRunMode.Invalid;
				foreach (DictionaryEntry connection in mRuntimeConnections)
				{
					runMode = (connection.Value as RuntimeConnection).RunMode;//just the last one
				}
				return runMode;
			}
		}

		/// <summary>
		/// Returns true if all are logged in.
		/// </summary>
		public bool LoggedIn
		{
			get
			{
				bool allLoggedIn = mRuntimeConnections.Count > 0;
				foreach (DictionaryEntry connection in mRuntimeConnections)
				{
					allLoggedIn &= (connection.Value as RuntimeConnection).LoggedIn;
				}
				return allLoggedIn;
			}
		}

		/// <summary>
		/// Creates a runtime connection for every configured connection
		/// </summary>
		/// <param name="clientConfig">Configuration of the connections</param>
		public ConnectionsManager(ClientConfig clientConfig)
		{
			mRuntimeConnections = new Hashtable();
			mIdToRuntimeMapping = new Hashtable();
			mNameToRuntimeMapping = new Hashtable();
			mNameToGuidMapping = new Hashtable();
			if (clientConfig != null)
			{
				for (int index = 0; index < clientConfig.Count; index++)
				{
					ConnectionConfig connection = clientConfig[index];
					RuntimeConnection newConnection = new RuntimeConnection(connection);
					// A duplicate CID keeps the first connection. The extra RuntimeConnection
					// object is created but then dropped, and its thread is never started.
					if (!mRuntimeConnections.Contains(connection.CID))
					{
						mRuntimeConnections.Add(connection.CID, newConnection);
					}
				}
			}
		}

		/// <summary>
		/// Returns the connection for a given id, and returns its guid
		/// </summary>
		/// <param name="svcId">Id to get connection for</param>
		/// <param name="guid">Out parameter. The unique id in the connection in case the connection is found</param>
		/// <returns></returns>
		public RuntimeConnection GetConnectionFromSVC(string svcId, out Guid guid)
		{
			string connectionId;

			if (ParseSVC(svcId, out connectionId, out guid))
			{
				RuntimeConnection runtimeConnection = mRuntimeConnections[connectionId] as RuntimeConnection;

				return runtimeConnection;

			}
			return null;
		}

		/// <summary>
		/// Adds a variable registration request
		/// </summary>
		/// <param name="valueProperties">Structure representing the connection and guid of the request to pass to the connection object</param>
		/// <returns>Returns the success flag of the operation</returns>
		public bool RegisterVariable(ValueProperties valueProperties)
		{
			Guid variableGuid;
			RuntimeConnection runtimeConnection = GetConnectionFromSVC(valueProperties.mId, out variableGuid);

			if (runtimeConnection != null && runtimeConnection.RegisterVariable(variableGuid, valueProperties))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Adds the name resolution request to every connection
		/// </summary>
		/// <param name="variableName">Name of the variable</param>
		public void AddGuidRequest(string variableName)
		{
			foreach (DictionaryEntry connection in mRuntimeConnections)
			{
				(connection.Value as RuntimeConnection).AddGuidRequest(variableName);
			}
		}



		public static bool ParseSVC(string svcId, out string connectionId, out Guid guid)
		{
			connectionId = null;
			guid = Guid.Empty;
			// Throws if svcId is null.
			if (svcId.StartsWith("svc://"))
			{
				string[] parts = svcId.Split('/');
				if (parts.Length == 4)
				{
					connectionId = parts[2];
					try
					{
						guid = XmlConvert.ToGuid(parts[3]);
						return true;
					}
					catch
					{ }
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the value state in a currently valid connection
		/// </summary>
		/// <param name="id">id of the variable</param>
		/// <returns>value sample of the variable</returns>
		public ValueSample GetValue(string id)
		{
			return GetValue(id, Guid.Empty);
		}

		/// <summary>
		/// Returns the value state in a currently valid connection 
		/// </summary>
		/// <param name="id">id of the variable</param>
		/// <param name="varGuid">guid of the variable</param>
		/// <returns>value sample of the variable</returns>
		public ValueSample GetValue(string id, Guid varGuid)
		{
			Guid guid;
			RuntimeConnection connection = GetConnectionFromSVC(id, out guid);
			if (connection != null)
			{
				return connection.GetValue(guid);
			}
			else
			{
				// Ids that are not svc URIs are treated as variable names. The owning connection
				// and guid are found once and then cached in the two name maps.
				if (mNameToRuntimeMapping.ContainsKey(id))
				{
					return (mNameToRuntimeMapping[id] as RuntimeConnection).GetValue((Guid)mNameToGuidMapping[id]);
				}
				else
				{
					foreach (DictionaryEntry entry in mRuntimeConnections)
					{
						RuntimeConnection runtimeConnection = entry.Value as RuntimeConnection;
						// The first connection that knows the name or the guid wins. The search
						// order follows Hashtable enumeration.
						if (runtimeConnection.HasVariable(id) || runtimeConnection.HasVariable(varGuid))
						{
							// Hashtable.Add throws if another thread has cached the same id in the
							// meantime.
							mNameToRuntimeMapping.Add(id, runtimeConnection);
							if (varGuid != Guid.Empty)
							{
								mNameToGuidMapping.Add(id, varGuid);
							}
							else
							{
								mNameToGuidMapping.Add(id, runtimeConnection.GetVariableGuid(id));
							}
							return runtimeConnection.GetValue((Guid)mNameToGuidMapping[id]);
						}
					}
				}
			}
			return null;
		}


		/// <summary>
		/// Sets the variable value in a currently valid connection
		/// </summary>
		/// <param name="id">variable id</param>
		/// <param name="value">value to set</param>
		public void SetValue(string id, VariableImage value, bool forceWrite)
		{
			Guid guid;
			RuntimeConnection connection = GetConnectionFromSVC(id, out guid);
			VariableImageList valueList = new VariableImageList();
			valueList.AddVariable(value);
			if (connection != null)
			{
				connection.SetValue(valueList, forceWrite);
			}
			else
			{
				if (mNameToRuntimeMapping.ContainsKey(id))
				{
					(mNameToRuntimeMapping[id] as RuntimeConnection).SetValue(valueList, forceWrite);
				}
				else
				{
					foreach (DictionaryEntry entry in mRuntimeConnections)
					{
						RuntimeConnection runtimeConnection = entry.Value as RuntimeConnection;
						// Unlike GetValue, the loop keeps going after a match. A second matching
						// connection is also written to, but its Add calls throw on the id that is
						// now present.
						if (runtimeConnection.HasVariable(id) || runtimeConnection.HasVariable(value.GUID))
						{
							mNameToRuntimeMapping.Add(id, runtimeConnection);
							if (value.GUID != Guid.Empty)
							{
								mNameToGuidMapping.Add(id, value.GUID);
							}
							else
							{
								mNameToGuidMapping.Add(id, runtimeConnection.GetVariableGuid(id));
							}
							runtimeConnection.SetValue(valueList, forceWrite);
						}
					}
				}
			}
		}

		/// <summary>
		/// Starts refresh in all connections
		/// </summary>
		/// <returns>Success rate</returns>
		public bool StartRefresh()
		{
			bool retVal = true;
			foreach (RuntimeConnection connection in mRuntimeConnections.Values)
			{
				retVal &= connection.StartRefresh();
			}
			return retVal;
		}

		/// <summary>
		/// Stops all connections (leaves them request stop). Actually waits for them to die, devaluating the effect of the first loop
		/// </summary>
		/// <returns>Success of stopping</returns>
		public bool StopRefresh()
		{
			// All stop flags are set first, so the threads wind down in parallel while each one is
			// joined in turn.
			foreach (RuntimeConnection connection in mRuntimeConnections.Values)
			{
				connection.SetStopRequest();
			}
			// Every connection gets the same 60 s timeout, applied one after another, so a full
			// stop can take up to 60 s times the number of connections.
			TimeSpan timeout = TimeSpan.FromSeconds(60);
			{
				bool retVal = true;
				foreach (RuntimeConnection connection in mRuntimeConnections.Values)
				{
					retVal &= connection.WaitToStop(timeout);
				}
				return retVal;
			}
		}

		/// <summary>
		/// Gets a specific connection from the connections manager
		/// </summary>
		/// <param name="connectionId">id of the connection to look for</param>
		/// <returns>The RuntimeConnection if found</returns>
		public RuntimeConnection GetConnection(string connectionId)
		{
			return mRuntimeConnections[connectionId] as RuntimeConnection;
		}

	}

	/// <summary>
	/// Internal class which holds the value in the runtime value staorage hash
	/// </summary>
	class ValueCacheItem
	{
		/// <summary>
		/// Ctor for the sample, which handles the absolute expiration of the variable
		/// </summary>
		/// <param name="valueProperties">Structure with id and the refresh expiration time</param>
		/// <param name="variableGuid">unique id of the variable</param>
		public ValueCacheItem(ValueProperties valueProperties, Guid variableGuid)
		{
			this.mValueProperties = valueProperties;
			mLastUpdate = DateTime.MinValue;
			// A new item starts with no expiration, so it is refreshed until its first read sets a
			// real deadline.
			mAbsoluteExpiration = DateTime.MaxValue;
			mVariableImage = null;
			this.mVariableGuid = variableGuid;
		}

		/// <summary>
		/// Property gets the absolute expiration time of the variable value. It is moved by the refresh expiration each time the value is read.
		/// </summary>
		/// <returns>Date time of the absolute expiration of the variable</returns>
		public DateTime AbsoluteExpiration
		{
			get
			{
				return mAbsoluteExpiration;
			}
		}

		public Guid VariableGuid
		{
			get
			{
				{
					return mVariableGuid;
				}
			}
		}

		/// <summary>
		/// Sets the image value. Called from the refresh
		/// </summary>
		/// <param name="image">Variable image update</param>
		/// <param name="lastUpdateTime">time of last update</param>
		public void SetNewImage(VariableImage image, DateTime lastUpdateTime)
		{
			mVariableImage = image;
			mLastUpdate = lastUpdateTime;
		}

		/// <summary>
		/// Returns the value sample and moves the absolute expiration by the refresh expiration
		/// </summary>
		/// <returns>Value sample of the variable</returns>
		public ValueSample GetValue()
		{
			// Each read pushes the expiration out to now plus the refresh expiration, so a
			// variable stays in the refresh set only while it keeps being read. With a 60 s
			// expiration, a value last read at 10:00:00 is dropped from refreshing after 10:01:00
			// until it is read again.
			this.mAbsoluteExpiration = DateTime.UtcNow + mValueProperties.mRefreshExpiration;
			if (mVariableImage != null)
			{
				return new ValueSample(mVariableImage, mLastUpdate);
			}
			return null;
		}

		ValueProperties mValueProperties;
		DateTime mAbsoluteExpiration;
		VariableImage mVariableImage;
		DateTime mLastUpdate;
		Guid mVariableGuid;

	}


	/// <summary>
	/// Class with value properties, contains the SVC id, and the refresh expiry time
	/// </summary>
	public struct ValueProperties
	{
		public ValueProperties(string id, TimeSpan refreshExpiration)
		{
			mId = id;
			mRefreshExpiration = refreshExpiration;
		}
		public string mId;
		public TimeSpan mRefreshExpiration;
	}
}
