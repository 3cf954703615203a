using System;
using System.IO;

namespace RALROVO.Core.RemoteAccess
{
  /////////////////////////////////////////////////////////////////////////////////
  // Delegates
  //
  /// <summary>
  /// The definition of the transmit progress and cancellation delegate.
  /// </summary>
  public delegate bool DataTransferProgressAndCancellationDelegate(DataTransferInfo dataTransferInfo);


  /// <summary>
  /// The definition of the transmit finished delegate.
  /// </summary>
  public delegate void DataTransferResultEventHandler(string transferId, DataTransferResult result);


  /// <summary>
  /// The delegate for reading data from the stream. 
  /// </summary>
  public delegate void SyncReadFromStreamDelegate(Stream stream);


  /// <summary>
  /// The delegate for reading data from the stream with utility data (Object).
  /// </summary>
  public delegate object AsyncReadFromStreamDelegate(Stream stream, object userData);


  /// <summary>
  /// The delegate for writing data to the stream.
  /// </summary>
  public delegate void SyncWriteToStreamDelegate(Stream stream);


  /// <summary>
  /// The delegate for writing data to the stream with utility data (Object).
  /// </summary>
  public delegate void AsyncWriteToStreamDelegate(Stream stream, object userData);
}
