/*
 * Contract for any type that exposes a readable and writable integer OrderIndex.
 */
namespace RALROVO.SharkPLC.IDE.Views
{
    public interface IOrderIndex
    {
        int OrderIndex { get; set; }
    }
}
