using System.Collections.Generic;
using System.Windows.Input;

namespace RALROVO.ApplicationModel
{
   /// <summary>
   /// Provides chance to generate the commands lazily.
   /// </summary>
   public interface IDeferredCommands
   {
      /// <summary>
      /// Generates the commands.
      /// </summary>
      /// <returns></returns>
      IEnumerable<ICommand> GenerateCommands();
   }
}
