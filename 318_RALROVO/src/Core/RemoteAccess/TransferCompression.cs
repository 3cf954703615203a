/*
 * Compression choices for transfers; Best is an alias with Deflate's value.
 */
using System;

namespace RALROVO.Core.RemoteAccess
{
  [Serializable]
  public enum TransferCompression
  {
    None,
    GZip,
    Deflate,
    Best = Deflate,
  }
}
