/*
 * Tracks which variables clients currently want and caches their latest images. Reading an unknown
 * GUID through GetVariableImage registers it with no image. GetGUIDsToRetrieve then lists it for
 * fetching, and RefreshVariables stores the fetched image. Interest lasts three minutes from the
 * first retrieval, or from a read that extends it. After that the entry is dropped on the next
 * retrieval pass unless it is marked AlwaysUpdate. A second table keeps the last image per GUID
 * regardless of interest, for callers that want an image to write. All members synchronize on the
 * mapping's SyncRoot.
 */
using System;
using System.Collections;

using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.WebServer
{
	internal enum ValueValidity
	{
		Valid = 0,
		Invalid = 1,
		// What the TPG answer calls them: the whole value, or only the GUID (unresolved).
		All = Valid, GUID = Invalid
	}

	/// <summary>
	/// One tracked variable; an Expiration of DateTime.MinValue means it has not yet been returned
	/// by GetGUIDsToRetrieve.
	/// </summary>
	internal class VariableImageAndDescription
	{
		public Guid VariableGUID;
		public VariableImage Image;
		public DateTime Expiration;
		public bool AlwaysUpdate;

		public VariableImageAndDescription(Guid variable_guid, VariableImage image, bool alwaysUpdate)
		{
			VariableGUID = variable_guid;
			Image = image;
			Expiration = DateTime.MinValue;
			AlwaysUpdate = alwaysUpdate;
		}
	}

	internal class VariablesManager
	{
		// Those variables not included into this map, cannot be updated in __Sync_PLC360.
		private Hashtable m_guid_to_image_desc_mapping;
		// Those variables not included into this list, cannot be updated in __Sync_PLC360.
		private Hashtable m_AllAvailablemages;
		// m_guid_to_image_desc_mapping is used to speed up searches only.
		private ArrayList m_descriptions_and_images;

		// This timeout is related to screens and timing attributes with the suffix "DEBUG".
		private readonly TimeSpan m_expiration_timeout = TimeSpan.FromMinutes(3.0);

		public VariablesManager()
		{
			m_guid_to_image_desc_mapping = new Hashtable();
			m_AllAvailablemages = new Hashtable();
			m_descriptions_and_images = new ArrayList();
		}

		/// <summary>
		/// Returns the GUIDs still of interest and rebuilds the collections with only those
		/// entries, dropping the rest. Despite its name, alwaysUpdated collects every kept entry.
		/// Example: an entry first returned at time t gets the expiration t+3 min. It is returned
		/// until then, and later only if a read extends it or it is AlwaysUpdate.
		/// </summary>
		public Guid[] GetGUIDsToRetrieve()
		{
			ArrayList guids = new ArrayList();
			ArrayList alwaysUpdated = new ArrayList();	// This list must be updated inside of next lock.
			lock (m_guid_to_image_desc_mapping.SyncRoot)
			{
				DateTime current_time = DateTime.UtcNow;
				for (int K = 0; K < m_descriptions_and_images.Count; K++)
				{
					VariableImageAndDescription desc = m_descriptions_and_images[K] as VariableImageAndDescription;
					bool IsFirstRead = (desc.Expiration == System.DateTime.MinValue);
					if (desc != null)
						if (IsFirstRead || (desc.Expiration > current_time) || (desc.AlwaysUpdate))
						{
							if (IsFirstRead)
								desc.Expiration = current_time + m_expiration_timeout;
							guids.Add(desc.VariableGUID);
							alwaysUpdated.Add(desc);
						}
				}

				// The list must be filled inside this lock; rebuilding from it keeps the ArrayList
				// and the map consistent.
				ReinitializeRefreshArrays_MustBeCalledFromWithinLock(alwaysUpdated);
			}
			return guids.ToArray(typeof(Guid)) as Guid[];	
		}

		/// <summary>
		/// Stores images only for GUIDs currently tracked. It rebuilds each image's value
		/// attributes from the local update time and the received quality. The image object passed
		/// in is changed, and the same instance goes into both tables.
		/// </summary>
		public void RefreshVariables(VariableImageList images)
		{
			if (images != null)
			{
				DateTime UpdateUtcTime = DateTime.UtcNow;
				lock (m_guid_to_image_desc_mapping.SyncRoot)
				{
					for (int i = 0; i < images.Count; i++)
						if (images[i] != null)
						{
							VariableImageAndDescription desc = m_guid_to_image_desc_mapping[images[i].GUID] as VariableImageAndDescription;
							if (desc != null)
							{
								desc.Image = images[i];
								desc.Image.ValueAttrs = new ValueAttributes(
									new RuntimeValueAttributes(UpdateUtcTime,
															  desc.Image.ValueAttrs.RuntimeAttributes.Quality)
									);
								// Images for untracked GUIDs are not added to the last-known
								// table.
								m_AllAvailablemages[images[i].GUID] = images[i];
							}
						}
				}
			}
		}

		/// <summary>
		/// With imageForSet, reads the last-known table without touching interest. Otherwise a
		/// tracked GUID returns its image, which is null until the first refresh. An unknown GUID
		/// is registered and returns null, so that the next GetGUIDsToRetrieve includes it.
		/// </summary>
		public VariableImage GetVariableImage(Guid variable_guid, bool update_expiration, bool imageForSet)
		{
			lock (m_guid_to_image_desc_mapping.SyncRoot)
			{
				if(imageForSet == true)
					return m_AllAvailablemages[variable_guid] as VariableImage;
				
				VariableImageAndDescription desc = m_guid_to_image_desc_mapping[variable_guid] as VariableImageAndDescription;
				if (desc != null)
				{
					if (update_expiration)
						desc.Expiration = DateTime.UtcNow + m_expiration_timeout;
					return desc.Image;
				}

				desc = new VariableImageAndDescription(variable_guid, null, false);
				m_guid_to_image_desc_mapping.Add(variable_guid, desc);
				m_descriptions_and_images.Add(desc);
			}

			return null;
		}

		/// <summary>
		/// Does nothing until validPeriod has passed. After that it drops every tracked entry, or
		/// every one that is not AlwaysUpdate. The last-known image table is not cleared here.
		/// </summary>
		public void ClearVariables(bool clearAlsoAlwaysUpdated, DateTime validPeriod)
		{
			var currentTime = DateTime.UtcNow;
			if (currentTime < validPeriod)
			{
				/*
				Do not clear variables if current time is not in timeout interval
				*/
				return;
			}
			lock (m_guid_to_image_desc_mapping.SyncRoot)
			{
				if (clearAlsoAlwaysUpdated)
				{
					m_descriptions_and_images.Clear();
					m_guid_to_image_desc_mapping.Clear();
				}
				else
				{
					/*
					When we clear variables we have to keep variables that are marked as always update
					*/
					var updatedVariables = new ArrayList();
					for (int K = 0; K < m_descriptions_and_images.Count; K++)
					{
						var desc = m_descriptions_and_images[K] as VariableImageAndDescription;
						if (desc != null)
							if (desc.AlwaysUpdate)
								updatedVariables.Add(desc);
					}
					ReinitializeRefreshArrays_MustBeCalledFromWithinLock(updatedVariables);
				}
			}
		}

		/// <summary>
		/// The caller must hold the SyncRoot lock. Rebuilds the ArrayList and the map from the
		/// given entries, skipping nulls.
		/// </summary>
		private void ReinitializeRefreshArrays_MustBeCalledFromWithinLock(ArrayList alwaysUpdated)
		{
			m_descriptions_and_images.Clear();
			m_guid_to_image_desc_mapping.Clear();
			for (int K = 0; K < alwaysUpdated.Count; K++)
			{
				VariableImageAndDescription desc = alwaysUpdated[K] as VariableImageAndDescription;
				if (desc != null)
				{
					m_descriptions_and_images.Add(desc);
					m_guid_to_image_desc_mapping.Add(desc.VariableGUID, desc);
				}
			}
		}

		/// <summary>
		/// Creates the entry if it is missing, so a variable marked for constant update is fetched
		/// even if nobody has read it yet.
		/// </summary>
		internal void SetAlwaysUpdate(Guid variableGuid, bool enable)
		{
			lock (m_guid_to_image_desc_mapping.SyncRoot)
			{
				VariableImageAndDescription desc = m_guid_to_image_desc_mapping[variableGuid] as VariableImageAndDescription;
				if (desc != null)
				{
					desc.AlwaysUpdate = enable;
				}
				else
				{
					VariableImageAndDescription newDesc  = new VariableImageAndDescription(variableGuid, null, enable);
					m_guid_to_image_desc_mapping.Add(variableGuid, newDesc);
					m_descriptions_and_images.Add(newDesc);
				}
			}
		}

		/// <summary>
		/// Like RefreshVariables, this affects only tracked GUIDs, but written images are stored as
		/// they are, without rewriting their timestamp.
		/// </summary>
		internal void UpdateImagesFromWrite(VariableImageList var_list)
		{
			lock (m_guid_to_image_desc_mapping.SyncRoot)
			{
				for (int i = 0; i < var_list.Count; i++)
					if (var_list[i] != null)
					{
						VariableImageAndDescription desc = m_guid_to_image_desc_mapping[var_list[i].GUID] as VariableImageAndDescription;
						if (desc != null)
						{
							desc.Image = var_list[i];
							m_AllAvailablemages[var_list[i].GUID] = var_list[i];
						}
					}
			}
		}
	}
}
