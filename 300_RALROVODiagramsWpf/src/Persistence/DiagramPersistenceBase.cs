/*
 * Defines the contract for persisting a diagram as XmlBuilder documents. It covers whole-tree save
 * and load, plus copy and paste of a chosen element list, all working against the attached
 * DiagramComponent.
 */
using System.Collections.Generic;
using System.Windows;
using RALROVO.Core.Persistence.Xml;

namespace RALROVO.Diagrams.Wpf.Persistence
{
  public abstract class DiagramPersistenceBase
  {
    /// <summary>
    /// Per-instance name of the clipboard format for copied diagram content.
    /// </summary>
    public readonly string ClipboardDataFormat = "DiagramComponentCopy";
    private DiagramComponent m_DiagramComponent;

    #region Construction

    protected DiagramPersistenceBase()
    {
    }

    #endregion

    /// <summary>
    /// Export the relevant objects of the diagramcomponent.
    /// In this implementation the whole Tree is exported.
    /// </summary>
    public abstract void Save(out XmlBuilder builder);


    /// <summary>
    /// Load into the tree.  No additional stuff is read outside the tree.
    /// </summary>
    public abstract void Load(XmlBuilderNode root);

    public abstract void Copy(out XmlBuilder builder, IList<DependencyObject> coll);
    public abstract void Paste(XmlBuilderNode root);

    public DiagramComponent DiagramComponent
    {
      get { return m_DiagramComponent; }
      // Only code in this assembly can attach the component. XamlDiagramPersistence reads it in
      // Save, Load and Paste, so it must be set before those are called.
      internal set { m_DiagramComponent = value; }
    }
  }
}
