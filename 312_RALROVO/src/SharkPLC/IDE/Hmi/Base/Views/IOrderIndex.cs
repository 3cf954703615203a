/*
 * Exposes a settable integer index used to order the implementing item.
 */
namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
  public interface IOrderIndex
  {
    int OrderIndex { get; set; }
  }
}
