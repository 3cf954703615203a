/*
 * Bundles the options of one transfer. The asynchronous path uses AsyncReader or AsyncWriter, the
 * blocking path uses SyncReader or SyncWriter, and both use Compression and ExtraHeaders. A
 * non-null writer selects an upload, and UserDataWrapper is what the asynchronous writer receives.
 */
using System.Collections.Generic;

namespace RALROVO.Core.RemoteAccess
{
	internal struct TransferParameters
	{
		public AsyncReadFromStreamDelegate AsyncReader;
		public AsyncWriteToStreamDelegate AsyncWriter;
		public SyncReadFromStreamDelegate SyncReader;
		public SyncWriteToStreamDelegate SyncWriter;
		public TransferUserStateWrapper UserDataWrapper;
		public DataTransferProgressAndCancellationDelegate ProgressAndCancellationCallback;
		public TransferCompression Compression;
		public IDictionary<string, string> ExtraHeaders;

		public TransferParameters(AsyncReadFromStreamDelegate asyncReader,
			AsyncWriteToStreamDelegate asyncWriter,
			SyncReadFromStreamDelegate syncReader,
			SyncWriteToStreamDelegate syncWriter,
			DataTransferProgressAndCancellationDelegate progressAndCancellationCallback,
			TransferUserStateWrapper userDataWrapper,
			TransferCompression compression,
			IDictionary<string, string> extraHeaders)
		{
			AsyncReader = asyncReader;
			AsyncWriter = asyncWriter;
			SyncReader = syncReader;
			SyncWriter = syncWriter;
			UserDataWrapper = userDataWrapper;
			ProgressAndCancellationCallback = progressAndCancellationCallback;
			Compression = compression;
			ExtraHeaders = extraHeaders;
		}
	}
}
