namespace RALROVO.SharkPLC.IDE.Views.StCodeEditor
{
    /// <summary>
    /// Settings for indentation.
    /// </summary>
    sealed class IndentationSettings
    {
        /// <summary>
        /// Gets/Sets whether lines that contain only whitespace should
        /// be indented too (true) or left empty (false).
        /// </summary>
        public bool LeaveEmptyLines = true;
        
        /// <summary>
        /// Gets/Sets the whitespace placed at each indentation level.
        /// </summary>
        public string IndentString = "\t";
    }
}
