/*
 * Byte-stream contract for a client data channel. It offers blocking and task-based reads and
 * writes over buffer ranges, plus waits bounded by a timeout, on top of the general channel and
 * serialization contracts.
 */
using System;
using System.IO;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels
{	
	public interface IClientDataUpdateChannel : IDataUpdateChannel, IRalrovoSerializable
	{
		Stream		BaseStream			{get;}
		void		Write(byte[] buffer, int offset, int length);
		int			Read(byte[] buffer, int offset, int max_length);
		int			ReadBlock(byte[] buffer, int offset, int max_length, TimeSpan tm_out);
		bool		WaitForData(TimeSpan tm_out);
		bool		WaitForData(TimeSpan tm_out, int length);

		System.Threading.Tasks.Task WriteAsync(byte[] buffer, int offset, int length);
		System.Threading.Tasks.Task<int> ReadAsync(byte[] buffer, int offset, int max_length);
		System.Threading.Tasks.Task<int> ReadBlockAsync(byte[] buffer, int offset, int max_length);
	}
}
