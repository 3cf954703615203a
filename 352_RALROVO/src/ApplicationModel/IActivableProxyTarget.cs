namespace RALROVO.ApplicationModel
{
   /// <summary>
   /// Activable target interface.
   /// </summary>
   public interface IActivableProxyTarget
   {
      /// <summary>
      /// Called when proxy activated.
      /// </summary>
      /// <param name="sender">The sender.</param>
      void OnProxyActivated(ActivableProxy sender);

      /// <summary>
      /// Called when proxy deactivated.
      /// </summary>
      /// <param name="sender">The sender.</param>
      void OnProxyDeactivated(ActivableProxy sender);
   }
}
