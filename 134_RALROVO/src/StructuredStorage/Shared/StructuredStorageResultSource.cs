/*
 * Where a result originated: Client, Server or Comm.
 */
namespace RALROVO.StructuredStorage.Shared
{
 public enum StructuredStorageResultSource
 {
  Client,
  Server,
  Comm,
 }
}
