namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
   /// <summary>
   /// Interface for rules for the hmi type switch.
   /// </summary>
   public interface IHmiGadgetTypeSwitchRules
   {
      /// <summary>
      /// Check if target is valid for type switch
      /// </summary>
      /// <param name="validationTarget"></param>
      /// <returns></returns>
      bool IsTargetValid(object validationTarget);
   }
}
