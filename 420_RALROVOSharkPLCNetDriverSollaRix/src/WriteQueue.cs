/*
 * Queues outgoing writes and sends them one at a time from a background loop started by the
 * constructor. AddOrUpdate copies the payload into a pooled buffer and either replaces a pending
 * write for the same group or appends a new one. Every 500 ms the loop sends the head item once
 * its Delay has passed since the previous write ended. The queue and the last-write time are
 * shared under one lock. Stop ends the loop, and Destroy disposes the decoder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using RALROVO.SharkPLC.ExecutableImage.Net.SollaRix.Communications.Drivers.Client.SollaRix;
using RALROVO.SharkPLC.NetDriver.Shared;
using Microsoft.Extensions.Logging;
using System.Buffers;

namespace RALROVO.SharkPLC.NetDriver.SollaRix;

internal class WriteQueue
{
	/// <summary>
	/// One pool is shared by every queue instance.
	/// </summary>
	private static readonly ArrayPool<byte> m_Buffers = ArrayPool<byte>.Create();

	private readonly Queue<WriteQueueItemHolder> m_Items_ReqLock = new Queue<WriteQueueItemHolder>();
	private readonly Decoder m_Encryptor;
	private readonly HttpClient m_HttpClient;
	private readonly ILogger? m_Logger;
	private DateTime m_LastWrite_ReqLock;
	private readonly INetServerSink m_ServerSink;
	private volatile bool m_Running;
	private Task m_Execute;


	public WriteQueue(Decoder decoder, HttpClient httpClient, INetServerSink serverSink, ILogger? logger)
	{
		m_Encryptor = decoder;
		m_HttpClient = httpClient;
		m_Logger = logger;
		m_ServerSink = serverSink;

		m_Execute = Execute();
	}


	#region Private methods

	private async Task Execute()
	{
		m_Running = true;
		try
		{
			while (m_Running)
			{
				try
				{ 
					// queue
					DateTime now = m_ServerSink.UtcNow;
					WriteQueueItemHolder? holder = null;
					lock (m_Items_ReqLock)
					{
						if (m_Items_ReqLock.Count > 0)
						{
							TimeSpan timeSinceLastWrite = now - m_LastWrite_ReqLock;
							// A zero or negative gap, such as after the sink clock moves back,
							// restarts the timing from now instead of sending.
							if (timeSinceLastWrite <= TimeSpan.Zero) 
								m_LastWrite_ReqLock = now;
							else 
							{
								WriteQueueItemHolder itemHolder = m_Items_ReqLock.Peek();
								// Only the head item is checked, so an item with a long delay
								// holds back everything behind it. With a 2 s delay and a write
								// that ended at t, the item goes out on the first pass at or after
								// t+2 s.
								if (timeSinceLastWrite >= itemHolder.Content.Delay)
									holder = m_Items_ReqLock.Dequeue();
							}
						}
					}
					if (holder != null)
					{
						// process
						await SollaRixDriver.ExecuteWrite(holder.Content, m_Encryptor, m_HttpClient, m_Logger);
						// The timestamp is taken after the write completes, so each delay counts
						// from the end of the previous write.
						lock (m_Items_ReqLock)
							m_LastWrite_ReqLock = m_ServerSink.UtcNow;
					}
				}
				catch (Exception ex)
				{
					m_Logger?.LogWarning("Problem in the WriteQueue #1: " + ex.Message);
				}

				// wait a little to release cpu
				await Task.Delay(500);
			}
		}
		catch (Exception ex)
		{
			m_Logger?.LogCritical("Problem in the WriteQueue #2: " + ex.Message);
		}
	}


	/// <summary>
	/// The rented array can be longer than the source, and only its first buffer.Length bytes are
	/// copied.
	/// </summary>
	public void AddOrUpdate(GroupContext<ZendetorGroupAddress, ZendetorVariableAddress> groupContext, string baseUri, Memory<byte> buffer, int valueOffset, TimeSpan delay)
	{
		byte[]? newBuffer = null;
		try
		{
			newBuffer = m_Buffers.Rent(buffer.Length);
			buffer.CopyTo(newBuffer);
			lock (m_Items_ReqLock)
			{ 
				// check if it already exists
				if (m_Items_ReqLock.Count > 0)
				{
					foreach (WriteQueueItemHolder item in m_Items_ReqLock)
					{
						// A match by GroupId replaces the content in place, so the item keeps its
						// queue position and takes the newest payload and delay.
						if (item.Content.GroupContext.GroupAddress.GroupId == groupContext.GroupAddress.GroupId)
						{
							item.Content = new WriteQueueItemContent(groupContext, baseUri, newBuffer, valueOffset, delay);
							return;  // done
						}
					}
				}

				// does not exist?
				m_Items_ReqLock.Enqueue(new WriteQueueItemHolder(new WriteQueueItemContent(groupContext, baseUri, newBuffer, valueOffset, delay)));
			}
		}
		catch
		{
			// On any failure, such as a throwing copy, the rented array goes back to the pool, and
			// the write is dropped silently.
			if (newBuffer != null)
				m_Buffers.Return(newBuffer);
		}
	}


	#endregion


	/// <summary>
	/// The returned task completes once the loop sees the cleared flag, after its current write and
	/// delay.
	/// </summary>
	public Task Stop()
	{
		m_Running = false;
		return m_Execute;
	}


	/// <summary>
	/// Exceptions from disposing the decoder are swallowed, so teardown continues.
	/// </summary>
	public void Destroy()
	{
		try
		{
			m_Encryptor.Dispose();
		}
		catch
		{
		}
	}


	internal class WriteQueueItemHolder(WriteQueueItemContent content)
	{
		public WriteQueueItemContent Content = content;
	}

	internal class WriteQueueItemContent(GroupContext<ZendetorGroupAddress, ZendetorVariableAddress> groupContext, string baseUri, byte[] buffer, int valueOffset, TimeSpan delay)
	{
		public readonly GroupContext<ZendetorGroupAddress, ZendetorVariableAddress> GroupContext = groupContext;
		public readonly string BaseUri = baseUri;
		public readonly byte[] Buffer = buffer;
		public readonly int ValueOffset = valueOffset;
		public readonly TimeSpan Delay = delay;
	}
}
