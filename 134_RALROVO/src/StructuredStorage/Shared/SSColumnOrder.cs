/*
 * Sort key pairing a column with an SSOrder; as a struct, its default has a null Column and an
 * Order of None (0).
 */
namespace RALROVO.StructuredStorage.Shared
{
 public struct SSColumnOrder
 {
  public string Column;
  public SSOrder Order;
 }
}
