/*
 * Reads XML from the system clipboard in the storage's data format and hands its root element to
 * the storage's Paste.
 */
using System;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation
{
  public class PasteAction : AbstractDiagramAction, IPasteAction
  {
    public virtual void Paste(object clipboard, DependencyObject o)
    {
      // As with copying, only a null clipboard argument reads the system clipboard.
      if (clipboard == null)
      {
        String xml = (string)Clipboard.GetData(this.DiagramComponent.Storage.ClipboardDataFormat);
        RALROVO.Core.Persistence.Xml.XmlBuilder builder = RALROVO.Core.Persistence.Xml.XmlBuilder.LoadDocumentFromString(xml);

        this.DiagramComponent.Storage.Paste(builder.RootElement);
      }
    }
  }
}
