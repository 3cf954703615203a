using System;
using System.Threading;
using System.Diagnostics;
using System.Collections;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.Server;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.EvaluationEngine.FBD.Platforms;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;

namespace RALROVO.AlvoTix.WebServer
{
    #region XMLValueDecription
    /// <summary>
    /// Value description of one Value
    /// </summary>
    internal class XMLValueDecription
    {
        /// <summary>
        /// Unique ID of the value
        /// </summary>
        public string ID;

        /// <summary>
        /// Current value image
        /// </summary>
        public VariableImage Image;

        /// <summary>
        /// Value image with TPG parameters
        /// </summary>
        public VariableImage TPGDefinition;

        /// <summary>
        /// Refreshing state
        /// </summary>
        public ValueValidity Validity;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">unique variable ID</param>
        /// <param name="image">Current value image</param>
        /// <param name="tpg_definition">Value with TPG parameters</param>
        /// <param name="validity">Refreshing state</param>
        public XMLValueDecription(string id, VariableImage image, VariableImage tpg_definition, ValueValidity validity)
        {
            ID = id;
            Image = image;
            TPGDefinition = tpg_definition;
            Validity = validity;

        }
    }
    #endregion

    #region XMLHistoryDecription
    /// <summary>
    /// Gadget history description
    /// </summary>
    internal class XMLHistoryDecription
    {
        /// <summary>
        /// UTC time of history
        /// </summary>
        public DateTime utcTime;

        /// <summary>
        /// Unique Gadget ID
        /// </summary>
        public string ID;

        /// <summary>
        /// Gadget history items
        /// </summary>
        public GraphHistoryItem[] Items;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="utc">UTC time of history</param>
        /// <param name="id">Gadget unique variable ID</param>
        /// <param name="items">Gadget history items</param>
        public XMLHistoryDecription(DateTime utc, string id, GraphHistoryItem[] items)
        {
            utcTime = utc;
            ID = id;
            Items = items;
        }
    }
    #endregion

    #region TimeFunctionItem
    ///<summary>
    ///Time function item
    ///</summary>
    internal class TimeFunctionItem
    {
        /// <summary>
        /// Time function item set time(UTC)
        /// </summary>
        public DateTime SetTime;

        /// <summary>
        /// Value image to set
        /// </summary>
        public VariableImage ValueToSet;

        /// <summary>
        /// Initialize the new instance
        /// </summary>
        /// <param name="set_time">Time to set</param>
        /// <param name="image">Value</param>
        public TimeFunctionItem(DateTime set_time, VariableImage image)
        {
            SetTime = set_time;
            ValueToSet = image;
        }
    }
    #endregion

    #region AlvoTixRefresher
    /// <summary>
    /// Refreshes variable images from server
    /// </summary>
    internal class AlvoTixRefresher
    {
        #region Fields
        /// <summary>
        /// Reference to storage for gadgets specific entries
        /// </summary>
        private RefreshersManager mRefreshersManager;

        /// <summary>
        /// List of TimeFunctionItems
        /// </summary>
        private ArrayList m_time_function_items;

        /// <summary>
        /// Login algorithm
        /// </summary>
        private LoginAlgorithm m_login_algorithm;

        /// <summary>
        /// Address of the communication partner
        /// </summary>
        private string m_host;

        /// <summary>
        /// Port number
        /// </summary>
        private int m_port;

        /// <summary>
        /// Credentials - user name
        /// </summary>
        private string m_user;

        /// <summary>
        /// Credentials - password
        /// </summary>
        private string m_password;

        /// <summary>
        /// Connection id
        /// </summary>
        private string mCId;

        /// <summary>
        /// Time span between two refreshments
        /// </summary>
        private TimeSpan m_refresh_pause;

        /// <summary>
        /// Maximum items that can be read refreshed in one telegram
        /// </summary>
        private int m_max_items_in_one_telegram;

        /// <summary>
        /// Platform object used for limitation of networking functions
        /// </summary>
        private IPlatform m_limitation_platform;

        /// <summary>
        /// Timeout for reading
        /// </summary>
        private TimeSpan m_read_timeout;

        /// <summary>
        /// Timeout for writing
        /// </summary>
        private TimeSpan m_write_timeout;

        /// <summary>
        /// Status of refresh
        /// </summary>
        private volatile bool m_running;

        /// <summary>
        /// Thread on which the refreshing is done
        /// </summary>
        private Thread m_refresh_thread;

        /// <summary>
        /// Unprotocolled socket induvidual for the refresher
        /// </summary>
        private SocketClient m_socket_client;

        /// <summary>
        /// PLC client induvidual for the refresher
        /// </summary>
        private DeviceAccess m_device_access;

        /// <summary>
        /// Varaibles manager responsible for updating and getting of variable values
        /// </summary>
        private VariablesManager m_varaibles_manager;

        /// <summary>
        /// Indicating whether a connection to the Alvotix is active
        /// </summary>
        public bool Connected
        {
            get {return m_Connected;}
        }
        private volatile bool m_Connected;

        /// <summary>
        /// Connections Id
        /// </summary>
        public string CId
        {
            get {return mCId;}
        }
        #endregion

        #region Locks
        /// <summary>
        /// Lock for the refresher internal data
        /// </summary>
        private object m_internal_lock = new Object();

        /// <summary>
        /// Lock for communication objects
        /// </summary>
        private object m_communication_lock = new Object();
        #endregion

        #region Constructor
        /// <summary>
        /// Inits internal variables
        /// </summary>
        /// <param name="refreshersManager">gadgets specific entries forwarding receiver</param>
        /// <param name="config">Connection configuration</param>
        public AlvoTixRefresher(RefreshersManager refreshersManager, ConnectionConfig config)
        {
            mRefreshersManager = refreshersManager;

            mCId = config.CID;
            // SimplifiedLogin in the platform config selects the SimpleMD5 algorithm, otherwise
            // the normal login is used.
            m_login_algorithm = config.Platform.TCPNativeConfig.SimplifiedLogin ? LoginAlgorithm.SimpleMD5 : LoginAlgorithm.Normal;
            m_host = config.Host;
            m_port = config.Port;
            m_user = config.Credentials.User;
            m_password = config.Credentials.Password;

            m_refresh_pause = config.Performance.RefreshRate;
            m_max_items_in_one_telegram = config.Performance.MaxItemsInOneTelegram;

            m_limitation_platform = new GeneralLimitationPlatform(config);
            m_read_timeout = config.Timeouts.Read;
            m_write_timeout = config.Timeouts.Write;

            m_varaibles_manager = new VariablesManager();
            m_time_function_items = new ArrayList();
        }
        #endregion

        #region Refreshing
        /// <summary>
        /// Starts or resumes refreshing in an own thread
        /// </summary>
        public void StartRefresh()
        {
            // Under the lock, a second call while running does nothing, so there is never more
            // than one refresh thread per refresher.
            lock(m_internal_lock)
                if(!m_running)
                {
                    m_running = true;
                    m_refresh_thread = new Thread(new ThreadStart(ExecuteRefresh));
                    m_refresh_thread.Start();
                }
        }
        
        /// <summary>
        /// Stops refreshing (Blocked until refreshing thread if finished)
        /// </summary>
        public void StopRefresh()
        {
            lock(m_internal_lock)
                if(m_running)
                {
                    m_running = false;
                    // The join happens inside the internal lock, so StartRefresh cannot start a
                    // new thread until the old loop has left. This can take up to one refresh
                    // pause or one 500 ms sleep.
                    m_refresh_thread.Join();
                    m_socket_client.Close();
                }
        }

        /// <summary>
        /// Executes refreshing - Endless loop
        /// </summary>
        private void ExecuteRefresh()
        {
            // Connecting timeout, lifetime of variables 
            TimeSpan connecting_timeout = TimeSpan.FromMinutes(3);
            // Stamp when connection attempt will timout
            DateTime connecting_timeout_instance = DateTime.MinValue;

            //instantiate new own communication objects for this refresher
            m_socket_client = new SocketClient(m_host, m_port);
            // The device access object works over this refresher's own socket, so all its calls
            // depend on the connection state of that socket.
            m_device_access = new DeviceAccess(m_socket_client);

            // setup socket
            m_socket_client.ConnectedPlatform = m_limitation_platform;
            m_socket_client.ReadTimeout = m_read_timeout;
            m_socket_client.WriteTimeout = m_write_timeout;

            bool close_connection = false;
            //Endless loop...
            while(m_running)
            {
                try
                {
                    //Wait some time if connection closing was manually initiated
                    //to give the os a chance to actually close the tcp con.:
                    if (close_connection)
                    {
                        close_connection = false;

                        // make sure to close the socket in the end
                        if (m_socket_client.Connected)
                        {
                            m_socket_client.Close();
                        }

                        // Gives the OS time to really close the TCP connection before the next
                        // pass tries to connect again.
                        Thread.Sleep(500);
                    }
                    
                    //Check connection status...
                    if(m_socket_client.Connected)//..connected?
                    {
                        //reset the connecting timeout when connected
                        m_Connected = true;
                        // Each pass that finds the socket connected pushes this deadline 3 minutes
                        // ahead. The ClearVariables calls below get the deadline from the last
                        // connected pass. Example: the last connected pass runs at 10:00:00, so
                        // the stamp is 10:03:00, and clearing while disconnected is measured
                        // against that time.
                        connecting_timeout_instance = DateTime.UtcNow + connecting_timeout;        

                        //get all varaibles that have to be refreshed right now...
                        Guid[] variables = this.m_varaibles_manager.GetGUIDsToRetrieve();

                        if(   variables != null         //...if some...
                           && variables.Length > 0  ) 
                        {
                            //...refresh images
                            this.RefreshVariables(variables);
                            // Skips the refresh pause at the end of the loop, because
                            // RefreshVariables already slept for m_refresh_pause. Without this,
                            // polling with pending variables would wait twice as long.
                            continue;
                        }
                    }
                    else//..not connected
                    {
                        m_socket_client.Connect(false);

                        if(! m_socket_client.Connected)
                        {
                            //clear variables if connecting timeout elapsed-> indicating variables as invalid
                            this.m_Connected = false;
                            // While disconnected, variables are cleared against the deadline from
                            // the last connected pass, not against the current time.
                            this.m_varaibles_manager.ClearVariables(false, connecting_timeout_instance);

                            //wait n seconds in the unconnected state - but interrupt
                            //it every 500 ms to return quickly when shutting down
                            for (int i = 0; i < 100; i++)
                            {
                                // Up to 100 sleeps of 500 ms, about 50 seconds between connect
                                // attempts. m_running is checked after each sleep so StopRefresh
                                // does not wait the full 50 seconds.
                                Thread.Sleep(500);
                                if (m_running == false)
                                {
                                    break;
                                }
                            }
                        }
                        else//...if not login
                        {
                            LoginResult login_result = null;
                            lock(m_communication_lock)
                                login_result = m_device_access.AlvoTixDeviceConfiguration.Login(m_login_algorithm, m_user, m_password);

                            // The login runs only on a pass where the socket was not connected at
                            // the start. After a successful Connect it happens once per new
                            // connection.
                            if(login_result.Success)
                            {
                                //clear invalid variables if connecting => indicating variables as valid
                                this.m_varaibles_manager.ClearVariables(false, connecting_timeout_instance);
                            }
                            else
                            {
                                // A failed login does not close the socket right away. The next
                                // pass sees the flag, closes the socket, waits 500 ms and then
                                // reconnects and logs in again.
                                close_connection = true;
                            }
                        }
                    }

                    //wait before next refreshing...
                    Thread.Sleep(m_refresh_pause);
                }
                catch(SocketClientException)//...socket client exception occured?...
                {
                    //...if socket comm. exception occured, clear the valiables if connect timeout elapsed
                    this.m_varaibles_manager.ClearVariables(false, connecting_timeout_instance);
                }
                catch(Exception ex)//...other exception?
                {
                    // Write Error Log
                    Debug.Write(ex.ToString());
                }
            }
        }
        /// <summary>
        /// Proceed time fuction items
        /// </summary>
        private void ProceedTimeFunctionItems()
        {
            //create images for set for items after settime time
            VariableImageList setlist = null;
            ///Current time
            DateTime currentTime;

            // This lock on the list object itself is shared with AddTimeFunctionItem, which keeps
            // the monitor thread and the refresh thread from changing the list at the same time.
            lock(m_time_function_items)
            {
                if(m_time_function_items.Count > 0)
                {
                    currentTime = DateTime.UtcNow;
                    setlist = new VariableImageList();
                    for(int i=0; i<m_time_function_items.Count; i++)
                    {
                        TimeFunctionItem tf_item = m_time_function_items[i] as TimeFunctionItem;
                        // Due items are picked by a strict comparison, so an item becomes due only
                        // once its UTC set time has passed. Items scheduled for later stay in the
                        // list.
                        if(tf_item != null && tf_item.SetTime < currentTime )
                        {
                            setlist.AddVariable(tf_item.ValueToSet);
                            // The item is removed by index, so i is stepped back to keep the next
                            // item from being skipped when the later items shift down.
                            m_time_function_items.RemoveAt(i);
                            i--;
                        }
                        //Do not break because time might not be in order should some monitor
                        //try to modify settime
                    }
                }
            }
            
            ///Proceed list written elsewhere
            if(setlist != null && setlist.Count > 0)
            {
                // The write runs outside the list lock, so AddTimeFunctionItem is not blocked for
                // the duration of network I/O.
                SetVariables(setlist);
            }
        }

        /// <summary>
        /// Executes refreshing of given variable identifications
        /// </summary>
        /// <param name="variables_to_refresh">Vaiable identifications to be refreshed</param>
        private void RefreshVariables(Guid[] variables_to_refresh)
        {
            // Scheduled writes are only handled from here. They run only on passes that are
            // connected and have variables to retrieve, so while disconnected they wait in the
            // list.
            ProceedTimeFunctionItems();

            if( variables_to_refresh != null && variables_to_refresh.Length > 0 )
            {
                VariableImageList images;
                lock(m_communication_lock)
                    images = this.m_device_access.AlvoTixDataStorage.GetVariablesByGUIDs(variables_to_refresh);

                //store images to local cache
                m_varaibles_manager.RefreshVariables(images);

                this.ProceedGraphHistory(images);

                Thread.Sleep(m_refresh_pause);
            }
        }

        /// <summary>
        /// Update gadgets histories
        /// </summary>
        /// <param name="images">Images to process for updates</param>
        private void ProceedGraphHistory(VariableImageList images)
        {
            // With no gadget entries set on the manager, graph history is simply not updated.
            GadgetSpecificEntries entries = this.mRefreshersManager.GadgetSpecificEntries;
            if (entries != null)
            {
                // All gadgets updated in one pass get the same UTC stamp.
                DateTime utc = DateTime.UtcNow;

                entries.UpdateGraphGadgets(utc, mCId, images, m_varaibles_manager);
            }
        }
        #endregion


        #region Internal Operations
        /// <summary>
        /// Add Time function item
        /// </summary>
        /// <param name="tf_item">Item to add</param>
        internal void AddTimeFunctionItem(TimeFunctionItem tf_item)
        {
            lock(m_time_function_items)
            {
                m_time_function_items.Add(tf_item);
            }
        }

        #endregion

        #region Public Operations
        /// <summary>
        /// Gets highest instance image for given variable identification
        /// </summary>
        /// <param name="variable_guid">Variable identification</param>
        /// <param name="imageForSet">true if the image is to be used for a set operation</param>
        /// <returns>Requested image - null if this can not be found</returns>
        public VariableImage GetVariableImage(Guid variable_guid, bool imageForSet)
        {

            // The second argument is always true here, so callers can only choose the imageForSet
            // flag.
            return this.m_varaibles_manager.GetVariableImage(variable_guid, true, imageForSet);
        }


        /// <summary>
        /// Sets an internal flag for the variable that will cause frequent requests to
        /// also read those variables that did not change - needed for IsValid() detection after a PLC restart
        /// </summary>
        /// <param name="variableGuid"></param>
        /// <param name="enable"></param>
        public void SetAlwaysUpdate(Guid variableGuid, bool enable)
        {
            // Only forwards the flag to the variables manager, which decides which GUIDs the loop
            // reads.
            m_varaibles_manager.SetAlwaysUpdate(variableGuid, enable);
        }

        /// <summary>
        /// Sets valiables by given variable image list
        /// </summary>
        /// <param name="var_list">Variable images (SystemIdentifier + value</param>
        public void SetVariables(VariableImageList var_list)
        {
            //Update AlvoTixRefresher VariableManager variable SetImage with
            //Versionindependent format (FMM-Format from SCADA)
            m_varaibles_manager.UpdateImagesFromWrite(var_list);

            try
            {
                lock(m_communication_lock)
                    m_device_access.AlvoTixDataStorage.SetVariables(var_list, m_socket_client.ConnectedVersion);
            }
            catch (SocketClientException)
            {
                //Store variable image if set failed
                m_device_access.StoreUnsettableVariables(var_list);
            }
        }
        #endregion
    }
    #endregion

    #region GraphHistoryItem
    /// <summary>
    /// Gadget type-based image entry.
    /// </summary>
    internal class GraphHistoryItem
    {
        #region Fields
        /// <summary>
        /// Current UTC time of history value
        /// </summary>
        public DateTime mDateTime;

        /// <summary>
        /// Value image
        /// </summary>
        public VariableImage mImage;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor - initializes new item instance
        /// </summary>
        /// <param name="utcTime">Current UTC time</param>
        /// <param name="image">Variable image</param>
        public GraphHistoryItem(DateTime utcTime, VariableImage image)
        {
            mDateTime = utcTime;
            mImage = image;
        }
        #endregion
    }
    #endregion

    #region GraphHistoryList
    /// <summary>
    ///  List of images of one gadget sorted by TimePeriod of history (50ms, 1s, 10min...)
    /// </summary>
    internal class GraphHistoryList
    {
        public const int MAX_POSSIBLE_ENTRIES = 200;
        #region Fields
        /// <summary>
        /// Next UTC time to save another entry
        /// </summary>
        private DateTime mSaveNext;

        /// <summary>
        /// Time step to save all values
        /// </summary>
        private TimeSpan mPeriod;

        /// <summary>
        /// Gadget history entries (ArrayList of GraphHistoryItem instances)
        /// </summary>
        private ArrayList mHistory;

        /// <summary>
        /// Max allowed entries
        /// </summary>
        private int m_MaxEntries;
        #endregion

        #region Properties
        /// <summary>
        /// Get period value
        /// </summary>
        public TimeSpan Period
        {
            get { return mPeriod; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor - initializes history list instance
        /// </summary>
        /// <param name="period">Time period to store entries</param>
        /// <param name="maxEntries">Max allowed entries</param>
        public GraphHistoryList(TimeSpan period, int maxEntries)
        {
            // MinValue makes the first Add with an image always save an entry.
            mSaveNext = DateTime.MinValue;
            mPeriod = period;
            mHistory = new ArrayList();
            m_MaxEntries = maxEntries;
        }
        #endregion

        #region Operations
        /// <summary>
        /// Add a variable image to the history list if UTC time was elapsed.
        /// The variable image entry is the Value TPG of variable.
        /// </summary>
        /// <param name="utcNow">Current UTC time</param>
        /// <param name="image">Variable image</param>
        public void Add(DateTime utcNow, VariableImage image)
        {
            //Save only images with value TPG
            if (image != null)
            {
                //Every gadgets has its own settings to save entries periodially
                if (utcNow >= mSaveNext)
                {
                    // The next save time is counted from this call, not from the previous save
                    // time. Example: with a 1 s period and an Add at 10:00:00.3, the next entry is
                    // saved at or after 10:00:01.3.
                    mSaveNext = utcNow + mPeriod;
                    lock (mHistory)
                    {
                        //Delete first entry if max number of entries was reached
                        if (mHistory.Count > m_MaxEntries)
                        {
                            // Only the oldest entry is dropped, one per saved entry, so the list
                            // does not keep growing with each period.
                            mHistory.RemoveAt(0);
                        }
                        mHistory.Add(new GraphHistoryItem(utcNow, image));
                    }
                }
            }
        }

        /// <summary>
        /// Retrieve the entries of history.
        /// </summary>
        /// <returns></returns>
        public GraphHistoryItem[] GetHistory()
        {
            GraphHistoryItem[] items;
            lock (mHistory)
            {
                // the length of returned array depond on existing number of entries
                items = mHistory.ToArray(typeof(GraphHistoryItem)) as GraphHistoryItem[];
            }
            return items;
        }
        #endregion
    }
    #endregion
}
