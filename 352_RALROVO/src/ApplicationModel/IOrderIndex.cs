namespace RALROVO.ApplicationModel
{
   /// <summary>
   /// Interface provides chance to adjust index.
   /// </summary>
   public interface IOrderIndex
    {
       /// <summary>
       /// Gets the index order.
       /// </summary>
       int OrderIndex { get; set; }
    }
}
