namespace RALROVO.ApplicationModel
{
   /// <summary>
   /// Interface provides chance to get allocation info from the list / tree.
   /// </summary>
   public interface IAdapterAllocations
   {
      /// <summary>
      /// Sets the specified value for the given index.
      /// </summary>
      /// <param name="index">The index.</param>
      /// <param name="value">The value.</param>
      void Set(int index, bool value);

      /// <summary>
      /// Gets the value for the specified index.
      /// </summary>
      /// <param name="index">The index.</param>
      /// <returns>Actual allocation value.</returns>
      bool Get(int index);
   }
}
