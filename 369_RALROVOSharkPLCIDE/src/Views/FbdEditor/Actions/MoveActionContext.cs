using System.Windows;
using System.Diagnostics.CodeAnalysis;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Actions
{
    /// <summary>
    /// Contexts for FbdMoveAction.
    /// </summary>
    [SuppressMessage(
      "StyleCop.CSharp.MaintainabilityRules",
      "SA1402:FileMayOnlyContainASingleClass",
      Justification = "Small internal class")]
  internal class MoveActionContext
    {
        /// <summary>
        /// Selection bounds. Filled only when more elements are moved.
        /// </summary>
        public Rect SelectionBounds;

        /// <summary>
        /// Translation vector for the complete selection. Filled only when more elements are moved.
        /// </summary>
        public Vector SelectionMoveDelta;

        /// <summary>
        /// Accumulated offset for all object being moved. Filled only when more elements are moved.
        /// </summary>
        public Vector AccumulatedSelectionMoveDelta;

        /// <summary>
        /// Accumulated offset for all objects being moved (corrections to fit the schema on snapping etc.)
        /// </summary>
        public Vector AccumulatedCorrection;
    }
}
