/*
 * Saves and restores diagram elements as XAML fragments inside an XML envelope. SerializeElements
 * wraps each element's XamlWriter output in a node tagged with a fresh Guid. DeserializeElements
 * parses those fragments with XamlReader and adds them to the first layer in z-index order. Save
 * and Load cover every layer, with Load clearing the layers first, while Copy and Paste touch only
 * the given list or node. IsCopyAction and IsPasteAction are true only while Copy or Paste runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using RALROVO.Core.Persistence.Xml;
using Xml = System.Xml;

namespace RALROVO.Diagrams.Wpf.Persistence
{
  public class XamlDiagramPersistence : DiagramPersistenceBase
  {
    private bool m_Copy;
    private bool m_Paste;

    // reader / writer only work with strings !!! 
    private string DiagramsNameSpace = "http://dev.example/diagrams";

    private string ElementIdName = "elemId";

    public bool IsCopyAction
    {
      get { return m_Copy; }
      private set { m_Copy = value; }
    }

    public bool IsPasteAction
    {
      get { return m_Paste; }
      private set { m_Paste = value; }
    }

    /// <summary>
    /// Builds diagrams &gt; diagramRepresentation &gt; element(elemId) &gt; xaml &gt; serialized
    /// object for each item, and returns the diagrams node without attaching it to doc. table maps
    /// object to Guid and revtable does the reverse. An object listed twice makes Hashtable.Add
    /// throw, and an empty list gives an empty diagramRepresentation.
    /// </summary>
    protected virtual XmlBuilderNode SerializeElements(XmlBuilder doc, IList<DependencyObject> coll,
                                                       out Hashtable table, out Hashtable revtable)
    {
      // auxiliary builder nodes
      XmlBuilderNode xamlNode;
      XmlBuilderNode ndd;
      string nameSpace = DiagramsNameSpace;


      XmlBuilderNode app = doc.CreateElement("diagrams",
                                             nameSpace);
      XmlBuilderNode diagr =
        doc.CreateElement("diagramRepresentation", nameSpace);
      app.AppendElement(diagr);
      table = new Hashtable();
      revtable = new Hashtable();

      foreach (DependencyObject o in coll)
      {
        StringWriter stringWriter = new StringWriter();
        Xml.XmlTextWriter xmlTextWriter = new Xml.XmlTextWriter(stringWriter);
        // element node ...
        XmlBuilderNode elnd = doc.CreateElement("element", nameSpace);
        // build the subtree ...
        diagr.AppendElement(elnd);
        Guid guid;
        // add an identifier ...
        guid = Guid.NewGuid();
        elnd.AppendAttribute(ElementIdName, Xml.XmlConvert.ToString(guid));
        xamlNode = doc.CreateElement("xaml", nameSpace);
        elnd.AppendElement(xamlNode);
        XamlWriter.Save(o, xmlTextWriter);
        Xml.XmlReader xmlr = new Xml.XmlTextReader(new StringReader(stringWriter.ToString()));
        // Rereading the XAML text and importing it through ReadElement places it under the xaml
        // node as real child elements.
        ndd = doc.ReadElement(xmlr);
        xamlNode.AppendElement(ndd);
        table.Add(o, guid);
        revtable.Add(guid, o);
      }
      return app;
    }

    /// <summary>
    /// Each xaml node's first child element is parsed with XamlReader and stored in table under the
    /// elemId Guid of its parent element node, with Guid.Empty passed as the fallback. A repeated
    /// Guid makes Hashtable.Add throw.
    /// </summary>
    protected virtual void DeserializeElements(XmlBuilderNode root, out Hashtable table)
    {
      // holds guid and framework element
      string ElIdName = ElementIdName;
      string nameSpace = DiagramsNameSpace;
      table = new Hashtable();
      XmlBuilderNode diagramRepresentation =
        root.GetElementsByTagName("diagramRepresentation", nameSpace)[0];
      // create a namespace manager for xpath extensions ...
      Xml.XmlNamespaceManager nmgr = new Xml.XmlNamespaceManager(new Xml.NameTable());
      nmgr.AddNamespace("diagram", nameSpace);
      var nl = diagramRepresentation.SelectNodes("//diagram:xaml", nmgr);
      // sort the readed items according to their zOrders.
      var orderedItems = new List<KeyValuePair<int, object>>();
      foreach (var node in nl)
      {
        var Hostnode = node.ParentElement;
        var rd = node.GetChildElement(0).GetXmlReader();
        var obj = XamlReader.Load(rd);
        // Panel.GetZIndex needs a UIElement; a parsed object that is not one reaches it as null
        // and makes it throw.
        orderedItems.Add(new KeyValuePair<int, object>(Panel.GetZIndex(obj as UIElement), obj));
        table.Add(Hostnode.GetGuidFromAttribute(ElIdName, Guid.Empty), obj);
      }
      // OrderBy is stable, so equal z-indices keep document order: items with z-indices 2, 0, 0
      // are added as the first 0, then the second 0, then the 2. Every item goes to Layers[0]
      // whatever layer it came from, and each must be a FrameworkElement or the foreach cast
      // throws.
      foreach (FrameworkElement o in orderedItems.OrderBy(p => p.Key).Select(p => p.Value))
      {
        DiagramComponent.DiagramTree.Layers[0].AddElement(o);
      }
    }


    /// <summary>
    /// The PreLoad operation should remove any elements from the tree...
    /// </summary>
    /// <param name="root"></param>
    protected virtual void PreLoad(XmlBuilderNode root)
    {
    }


    protected virtual void PostLoad(XmlBuilderNode root)
    {
    }

    /// <summary>
    /// Layers are flattened in order into one list, so the saved document does not record which
    /// layer held an element; IsCopyAction is cleared so SerializeElements overrides see a full
    /// save.
    /// </summary>
    public override void Save(out XmlBuilder builder)
    {
      IsCopyAction = false;
      builder = new XmlBuilder();
      Hashtable table, revtable;
      List<DependencyObject> els = new List<DependencyObject>();
      foreach (var diagramTreeLayer in DiagramComponent.DiagramTree.Layers)
      {
        foreach (DependencyObject fe in diagramTreeLayer.Children)
        {
          els.Add(fe);
        }
      }
      var elementsNode = SerializeElements(builder, els, out table, out revtable);
      builder.RootElement = elementsNode;
    }

    /// <summary>
    /// PreLoad runs while the old elements are still in the layers and PostLoad after the new ones
    /// are added, so overrides can act on either tree.
    /// </summary>
    public override void Load(XmlBuilderNode root)
    {
      IsPasteAction = false;
      PreLoad(root);
      Hashtable table;
      // remove all from the tree ...
      foreach (var diagramTreeLayer in DiagramComponent.DiagramTree.Layers)
      {
        diagramTreeLayer.Children.Clear();
      }
      DeserializeElements(root, out table);
      PostLoad(root);
    }

    /// <summary>
    /// IsCopyAction is true only while serialization runs; the finally resets it even when
    /// serialization throws, and such an exception is caught and not rethrown.
    /// </summary>
    public override void Copy(out XmlBuilder builder, IList<DependencyObject> coll)
    {
      IsCopyAction = true;
      builder = null;
      try
      {
        builder = new XmlBuilder();
        Hashtable table;
        Hashtable revtable;
        XmlBuilderNode elementsNode = SerializeElements(builder, coll, out table, out revtable);
        builder.RootElement = elementsNode;
        return;
      }
      catch (Exception)
      {
        return;
      }
      finally
      {
        IsCopyAction = false;
      }
    }

    /// <summary>
    /// Adds the elements under root to the first layer without clearing existing ones and without
    /// calling PreLoad or PostLoad. IsPasteAction is true only while DeserializeElements runs, and
    /// exceptions are caught and not rethrown.
    /// </summary>
    public override void Paste(XmlBuilderNode root)
    {
      IsPasteAction = true;
      string s = System.Windows.Clipboard.GetText(TextDataFormat.Text);
      try
      {
        Hashtable table;
        DeserializeElements(root, out table);
        return;
      }
      catch (Exception)
      {
        return;
      }
      finally
      {
        IsPasteAction = false;
      }
    }
  }
}
