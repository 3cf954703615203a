namespace RALROVO.DS3.Client
{
   /// <summary>
   /// Options class used when reading a collection. 
   /// </summary>
   public class DS3CollectionReaderOptions
   {
      /// <summary>
      /// Records count for the returned data, per call.
      /// Optional.
      /// </summary>
      public int Count;

      /// <summary>
      /// Optional. False by default. Set to True to skip duplications in the data being read.
      /// </summary>
      public bool SkipDuplications;

      /// <summary>
      /// Optional. False by default. Set to True to throw exception when SkipDuplications is also True but duplications cannot be checked for and skipped.
      /// </summary>
      public bool ThrowIfCannotSkipDuplications;
   }
}
