namespace RALROVO.SharkPLC.IDE.Definitions.Hw.Mbus
{
   /// <summary>
   ///    Definition of enumeration which is used in deployment and in runtime.
   /// </summary>
   public static class DeployDefinitionsMbus
   {
      #region Definitions which are used for deployment
      /// <summary>
      /// Version of deployment data for export/import structure, 
      /// This value is used for testing file version and it needs to be increased after an update of the export file is needed
      /// </summary>
      public const byte ExecutableImageMbusSectionVersion = 9;
      #endregion Definitions which are used for deployment
   }
}
