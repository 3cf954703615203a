using System;

namespace RALROVO.ApplicationModel.View
{
   /// <summary>
   /// The factory is meant to run only when the key has no cached view.
   /// </summary>
   public interface ICellViewCache : IViewModel
   {
      /// <summary>
      /// Gets the cell view.
      /// </summary>
      /// <param name="viewKey">Unique view key.</param>
      /// <param name="cellViewFactory">The cell view factory, create a view in a lazy style.</param>
      /// <returns>Cached view.</returns>
      IViewModel GetCellView(object viewKey, Func<IViewModel> cellViewFactory);
   }
}
