/*
 * Client-side data storage that reads and writes variable values with request objects sent through
 * the shared SocketClient. Writes that fail with SocketClientException are kept in
 * m_UnsettableItems, keyed by GUID, so a later value for a variable replaces an earlier one. Every
 * read and every write first tries to flush this backlog. The flush runs on the caller's thread,
 * sends batches of up to 20 images and stops starting new batches after about 60 seconds, so the
 * first call after an outage can take longer. The table is shared between threads, and every
 * access to it takes its lock.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using RALROVO.AlvoTix.DataAccess.Server;
using System.Threading.Tasks;

namespace RALROVO.AlvoTix.DataAccess.Client
{
    using RALROVO.AlvoTix.DataAccess.RemoteAccess;
    /// <summary>
    /// Data storage implementation using sockets (remote access).
    /// </summary>
	public class DataStorageDeviceAccess : IAlvoTixDataStorage
	{
		private SocketClient m_socket_client;
        private Hashtable m_UnsettableItems; //  key:variable GUID, value:UnsettableVariableItem
        
		/// <summary>
		/// You don't wan't to use this either...
		/// </summary>
		public DataStorageDeviceAccess(SocketClient socket_client): base()
		{
			m_socket_client = socket_client;
            m_UnsettableItems = new Hashtable();
		}

        /// <summary>
        /// Stores each non-null image under its GUID, replacing any older pending value for the
        /// same variable.
        /// </summary>
        internal void StoreUnsettableVariables(VariableImageList varImages)
        {
            lock (m_UnsettableItems) 
            {
                for (int i = 0; i < varImages.Count; ++i)
                {
                    VariableImage vi = varImages[i];
                    if (vi != null)
                        m_UnsettableItems[vi.GUID] = new UnsettableVariableItem(vi);
                }
            }
        }

        #region IAlvoTixDataStorage Members

		/// <summary>
		/// List available variables using selection flags.
		/// </summary>
		/// <param name="selection"></param>
		/// <returns></returns>
		public VariableDescriptionList ListAvailableVariables(VariableSelection selection)
		{
			// Returns null, not an empty list, when the reply is missing or has another type.
			ListDataRequest req = new ListDataRequest(null, selection);
			ListDataResponse res = m_socket_client.SendObject(req, false) as ListDataResponse;

			if (res != null)
				return res.TransferredDescriptions;

			return null;
		}

		/// <summary>
		/// Get description for variables with the desired name.
		/// </summary>
		/// <param name="variable_names"></param>
		/// <returns></returns>
		public VariableDescriptionList GetDescriptionsByName(string[] variable_names)
		{
            GetDescriptionsByVariableNamesRequest req = new GetDescriptionsByVariableNamesRequest(m_socket_client.ConnectedVersion, null, variable_names);
			ListDataResponse res = m_socket_client.SendObject(req, false) as ListDataResponse;

			if (res != null)
				return res.TransferredDescriptions;

			return null;
		}

		/// <summary>
		/// Get a list of variable images for the specified guids.
		/// </summary>
		/// <param name="guids">Guids of requested variables.</param>
		/// <returns>List of variables. Not all requested guids have to be in resulting list.</returns>
		public VariableImageList GetVariablesByGUIDs(Guid[] guids)
		{
            // If flushing the backlog throws, the exception propagates and the read is not sent.
            ProcessUnsettableItems();

            // The request is built without a storage, so here it is only serialized and sent;
            // DataRequest pages long GUID lists itself.
            DataRequest request = new DataRequest(null, guids);
            DataResponse response = m_socket_client.SendObject(request, false) as DataResponse;

            if (response != null)
                return response.TransferredVariables;

            return null;
		}

        /// <summary>
        /// Get a list of variable images for the specified guids.
        /// </summary>
        /// <param name="guids">Guids of requested variables.</param>
        /// <returns>List of variables. Not all requested guids have to be in resulting list.</returns>
        public async Task<VariableImageList> GetVariablesByGUIDsAsync(Guid[] guids)
        {
            ProcessUnsettableItems();

            DataRequest request = new DataRequest(null, guids);
            DataResponse response = await m_socket_client.SendObjectAsync(request, false) as DataResponse;

            if (response != null)
                return response.TransferredVariables;

            return null;
        }


		/// <summary>
		/// Get a list of variable images for the specified indices in list.
		/// </summary>
		/// <param name="guids">List of guids.</param>
		/// <param name="offset">Start index.</param>
		/// <param name="length">Count of variables to be read.</param>
		/// <returns>List of variables. Not all requested variables have to be in resulting list (e.g. if no variable is on the desired indices).</returns>
		public VariableImageList GetVariablesByGUIDs(Guid[] guids, int offset, int length)
		{
			// The backlog is flushed here and again inside the inner GetVariablesByGUIDs call. The
			// second flush returns at once once the table is empty.
			ProcessUnsettableItems();

			// Example: 10 guids, offset 8 and length 5 give a count of 2, so guids 8 and 9 are
			// requested. A negative offset, or a count of zero or less, returns an empty list
			// without a round trip.
			int count = Math.Min(length, guids.Length - offset);

			if (offset >= 0 && count > 0)
			{
				Guid[] req_guids = new Guid[count];
				for (int i = 0; i < count; i++)
					req_guids[i] = guids[offset + i];
			
				return GetVariablesByGUIDs(req_guids);
			}

			return new VariableImageList();
		}

		/// <summary>
		/// Set variable value by guid.
		/// </summary>
		/// <param name="new_values">New variable values.</param>
		public void SetVariables(VariableImageList new_values, RemoteVersion remoteVersion)
		{
            // Pending older values are sent before the new ones, so they cannot arrive later and
            // overwrite them.
            SetValuesRequest requestOnly = ProcessUnsettableItemsAndPrepareRequest(new_values, ref remoteVersion);

            try
            {
                m_socket_client.SendObject(requestOnly, true);
            }
            catch (SocketClientException exc)
            {
                // The failed values join the backlog before the exception is rethrown, so a later
                // call retries them.
                StoreUnsettableVariables(new_values);
                throw exc;
            }

		}

        /// <summary>
        /// If the flush fails, the new values are queued as well, so values handed to SetVariables
        /// are not lost. remoteVersion is passed to the request unchanged.
        /// </summary>
        private SetValuesRequest ProcessUnsettableItemsAndPrepareRequest(VariableImageList new_values, ref RemoteVersion remoteVersion)
        {
            try
            {
                ProcessUnsettableItems();
            }
            catch (SocketClientException exc)
            {
                StoreUnsettableVariables(new_values);
                throw exc;
            }

            return new SetValuesRequest(null, new_values, remoteVersion);

        }

        /// <summary>
        /// Set variable value by guid.
        /// </summary>
        /// <param name="new_values">New variable values.</param>
        public async Task SetVariablesAsync(VariableImageList new_values, RemoteVersion remoteVersion)
        {
            // Same sequence as SetVariables; only the final send is awaited.
            SetValuesRequest requestOnly = ProcessUnsettableItemsAndPrepareRequest(new_values, ref remoteVersion);

            try
            {
                await m_socket_client.SendObjectAsync(requestOnly, true);
            }
            catch (SocketClientException exc)
            {
                StoreUnsettableVariables(new_values);
                throw exc;
            }

        }

		private void ProcessUnsettableItems()
		{   //called by client
			DateTime endTime;
            VariableImageList varImages;

			lock (m_UnsettableItems)
			{
				// Returns at once when nothing is pending, so calls with an empty backlog cost no
				// time.
				if (m_UnsettableItems.Count == 0)
					return;
			}

			// The 60-second limit is checked only after each batch, so a slow send can run past
			// it.
			endTime = DateTime.UtcNow + new TimeSpan(0, 0, 60);

            do
            {
                varImages = new VariableImageList();
                lock (m_UnsettableItems)
                {
                    foreach (DictionaryEntry kvp in m_UnsettableItems)
                    {
                        UnsettableVariableItem uv = kvp.Value as UnsettableVariableItem;

                        if (uv != null && uv.VarImage != null)
                            varImages.AddVariable(uv.VarImage);
                        // A batch holds at most 20 images; a full batch is the signal that more
                        // may remain.
                        if (varImages.Count >= 20)
                            break;
                    }
                }

                if (varImages.Count > 0)
                {
                    SetValuesRequest requestOnly = new SetValuesRequest(null, varImages, new RemoteVersion(0, 6, 0, 0));
                    // If this send throws, the batch stays in the table, because entries are
                    // removed only after a successful send.
                    m_socket_client.SendObject(requestOnly, true);

                    lock (m_UnsettableItems)
                    {
                        for (int i = 0; i < varImages.Count; ++i)
                            m_UnsettableItems.Remove(varImages[i].GUID);
                    }
                }
            } while ((varImages.Count >= 20) & (DateTime.UtcNow <= endTime));
		}

        /// <summary>
        /// Sets process data to automat.
        /// </summary>
        public void SetEverythingToAutomat()
        {
            // The request carries the version negotiated for this connection.
            SetEverythingToAutomatRequest request = new SetEverythingToAutomatRequest(null, m_socket_client.ConnectedVersion);
            m_socket_client.SendObject(request, true);
        }
		#endregion
	}
}
