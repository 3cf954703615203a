using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.EvaluationEngine.FBD.UI
{
    /// <summary>
    /// Set variable value.
    /// </summary>
    public delegate void SetVariableValueDelegate(IVariable engine_variable, object val, bool force_local_change);

    public struct CustomEditorExtendedParams
    {
        /// <summary>
        /// If RCIGStandalone.FBDEditor is running.
        /// </summary>
        public bool Running;
        /// <summary>
        /// The running evaluation engine.
        /// </summary>
        public Evaluation Eval;
        /// <summary>
        /// Use the function in order to change variable value on the BKI.
        /// Pass local variable
        /// </summary>
        public SetVariableValueDelegate SetValue;
        /// <summary>
        /// Node definition description taken from the library.
        /// </summary>
        public FBDDescription NodeDescription;
    }
}
