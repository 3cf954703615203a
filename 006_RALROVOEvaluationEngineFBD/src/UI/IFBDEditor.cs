using System;

namespace RALROVO.EvaluationEngine.FBD.UI
{
    /// <summary>
    /// This interface is used by FBD editor to draw boxes.
    /// </summary>
    public interface IFBDEditor
    {
        /// <summary>
        /// This method must draw the input box on the given bitmap.
        /// </summary>
        /// <param name="box">Real node, used for evaluation.</param>
        /// <param name="bitmap">The bitmap to be drawn on.</param>
        void DrawBox(Object bitmap, FunctionNode box);

        /// <summary>
        /// This function is called by FBD editor in order to get
        /// small image for toolbar.
        /// </summary>
        /// <param name="box">Box to return image for</param>
        /// <returns></returns>
        Object GetSmallImage(FunctionNode box);

        /// <summary>
        /// This function is called by FBD editor in order to get
        /// image for the toolbar group by its display name.
        /// </summary>
        /// <param name="name">Display name of the toolbar group.</param>
        /// <returns></returns>
        Object GetGroupImage(String name);

        /// <summary>
        /// This method must return the description of the passed terminal.
        /// Description is in format <br />
        /// CYCLE :                   [True, False] :     If True (1) is set CODESYS program will generate 
        ///                                               array of Bool as readback, if False (0) generates the Time Sample.
        /// Where the first string is terminal name, second terminal’s current value and the last is terminal description.
        /// </summary>
        /// <param name="box">Real node, used for evaluation.</param>
        /// <param name="terminal_name">Name of the terminal to return description for.</param>
        /// <returns></returns>
        String GetTerminalDescription(FunctionNode box, String terminal_name);

        /// <summary>
        /// This method is to start node custom dialog.
        /// </summary>
        /// <param name="box">Real node to be shown / changed</param>
        /// <param name="extended_params">Extended parameters if RCIGStandalone.FBDEditor is running and
        /// if the caller can work with them.</param>
        /// <returns></returns>
        IDisposable CustomDialog(FunctionNode box, CustomEditorExtendedParams extended_params);
    }
}
