/*
 * Splits the GUIDs of the variables chosen for communication into arrays of at most the project's
 * DataChunkSize and hands them out in turn, wrapping around. The chunks are built once, in the
 * constructor.
 */
using System;
using System.Collections;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.IDE.Projects;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.IDE.VariablesAccess
{
	/// <summary>
	/// Summary description for RemoteCommunicationOraganization.
	/// </summary>
	public class RemoteCommunicationOraganization
	{
		// Organization auxiliary services
		int m_current_chunk_index;
		/// <summary>
		/// Each entry is a Guid[] holding a consecutive run of the selected variables' GUIDs.
		/// </summary>
		ArrayList m_chunks;
		PLCProject m_project;
		VariablesStorage m_variables;

		VariableSelection m_VariablesToCommunicate;

		public RemoteCommunicationOraganization(PLCProject project, VariableSelection variablesToCommunicate)
		{
			m_project = project;
			m_variables = project.Evaluation.Variables;
			m_VariablesToCommunicate = variablesToCommunicate;
			m_chunks = new ArrayList();
			CreateChunks();
			Reset();
		}

		private void CreateChunks()
		{
			m_chunks.Clear();
			VariableDescriptionList buffer = new VariableDescriptionList(RALROVO.AlvoTix.DataAccess.Server.RemoteVersion.DontCareRemoteVersion);
			buffer.AddAllDescriptions(m_VariablesToCommunicate, m_variables);
			ArrayList temp = new ArrayList(buffer.Count);
			foreach (VariableDescription item in buffer)
				{
				temp.Add(item.GUID);
				}
			int chunk_size = m_project.DataChunkSize;
			int cnt = temp.Count;
			int lastpos = 0;
			// E.g. 10 GUIDs with a chunk size of 4 give chunks of 4, 4 and 2; with no variables no
			// chunk is made.
			while (cnt > 0)
				{
				int to_copy = Math.Min(chunk_size, cnt);
				System.Guid[] guids = new System.Guid[to_copy];
				temp.CopyTo(lastpos, guids, 0, to_copy);
				m_chunks.Add(guids);
				cnt -= to_copy;
				lastpos += to_copy;
				}
		}

		public void Reset()
		{
			m_current_chunk_index = 0;
		}

		/// <summary>
		/// Returns the current chunk and advances, wrapping to the first after the last; with 3
		/// chunks the order is 0, 1, 2, 0 and so on until Reset.
		/// </summary>
		public System.Guid[] GetNextChunk()
		{
			System.Guid[] buffer = m_chunks[m_current_chunk_index] as System.Guid[];
			m_current_chunk_index ++;
			if (m_current_chunk_index >= m_chunks.Count)
			{
				m_current_chunk_index = 0;
			}	
			return buffer;
		}


	}
}
