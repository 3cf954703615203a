/*
 * Lets a data grid column expose the rules object that applies to it.
 */
namespace RALROVO.ApplicationModel.View
{
   public interface IDataGridRulesColumn
   {
      SimpleDataGridColumnRules Rules { get; }
   }
}
