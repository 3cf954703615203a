/*
 * Extension shortcuts that resolve variable and controller references and then fetch runtime info
 * through RuntimeInfoManager.Current. ValueModel and VariableFlagsModel views are obtained through
 * GetCreate.
 */
namespace RALROVO.Core.Extensions
{
    using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
    using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

    /// <summary>
    /// Some extensions to simplify access to runtime info
    /// </summary>
    public static class RuntimeInfoExtensions
    {
        public static VariableRuntimeInfo GetRuntimeInfo(this VariableModel var, Item controller)
        {
            return RuntimeInfoManager.Current.Get(controller, var);
        }

        /// <summary>
        /// Returns null if either reference has no element, and the manager is never asked.
        /// </summary>
        public static VariableRuntimeInfo GetRuntimeInfo(this VariableModelReference vref, ItemReference cref)
        {
            var var = vref.Element;
            var ctrl = cref.Element;
            return var != null && ctrl != null ? var.GetRuntimeInfo(ctrl) : null;
        }

        /// <summary>
        /// Only the variable reference is checked; c is passed on as given.
        /// </summary>
        public static VariableRuntimeInfo GetRuntimeInfo(this VariableModelReference vref, Item c)
        {
            var var = vref.Element;
            return var != null ? var.GetRuntimeInfo(c) : null;
        }

        /// <summary>
        /// Goes through ValueModel.GetCreate instead of constructing a new ValueModel on each call.
        /// </summary>
        public static ValueModel GetValue(this VariableRuntimeInfo vrti)
        {
            return ValueModel.GetCreate(vrti);
        }
        public static VariableFlagsModel GetFlags(this VariableRuntimeInfo vrti)
        {
            return VariableFlagsModel.GetCreate(vrti);
        }
    }
}
