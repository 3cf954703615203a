/*
 * Declares the preview view contract: the previewed entry, its full LCD format string, overlap
 * text updated from a maximum length, and a moved flag.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;

namespace RALROVO.SharkPLC.IDE.Views.HmiEditor
{
   public interface IHmiTextEditorPreviewView
   {
       string  FullFormattingStringLcd { get; }

       string Overlap { get; }

       void UpdateOverlap(int newMaxLength);

       bool IsMoved { set; get; }

       HmiTextMenuEntry PreviewedEntry { get; }
   }
}
