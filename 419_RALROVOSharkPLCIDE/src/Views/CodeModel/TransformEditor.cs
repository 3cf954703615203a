/*
 * View model over TransformParameters that shows a transform's parameters as argument editors
 * generated from the given target objects.
 */
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.CodeModel
{
    /// <summary>
    /// Transform editor is used to show parameters.
    /// </summary>
    public class TransformEditor : ModelViewModel<TransformParameters>
    {
        #region Public properties

        /// <summary>
        /// Gets the transform hint (description).
        /// </summary>
        public string Hint { get; private set; }

        /// <summary>
        /// Always true; no state of the editor changes it.
        /// </summary>
        public bool IsWritable
        {
            get
            {
                return true;
            }
        }

        public ArgumentEditor[] Arguments { get; private set; }

        #endregion Public properties

        #region Constructors

        /// <summary>
        /// The base gets an empty string and null, so the editor's content comes only from the
        /// argument editors built from targets.
        /// </summary>
        public TransformEditor(object[] targets)
            : base(string.Empty, null)
        {
            Arguments = ArgumentEditor.Generate(targets);
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Factory that just calls the constructor, so both paths produce the same editor.
        /// </summary>
        public static TransformEditor Create(object[] targets)
        {
            return new TransformEditor(targets);
        }

        #endregion Public methods
    }
}
