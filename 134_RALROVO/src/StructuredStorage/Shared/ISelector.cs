/*
 * Produces an SSReader for a context; the offset defaults to 0.
 */
namespace RALROVO.StructuredStorage.Shared
{
 public interface ISelector
 {
  SSReader GetReader(ISSContext context, int offset = 0);
 }
}
