/*
 * Saves and loads a graphic editor page with its HMI resource list and an optional source
 * reference through the reader and writer interfaces. Entries are read in the order they are
 * written: resource info, source reference, page.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    [SerializationGuid("053604F6-01C1-4FCF-AA44-B8DBF62385D0")]
  public class GraphicPageSerializer : IRalrovoSerializable
  {
    /// <summary>
    /// Every read and write here uses this namespace, so both sides must use the same value.
    /// </summary>
    private const string DocumentNamespace = "http://schemas.example/shark-ide-2";

    public GraphicEditorPageBase Page { get; set; }

    public IEnumerable<HmiResourceInfo> ResourceInfo { get; set; }
    public IDeferredReference AssociatedSourceReference { get; set; }

    #region Implementation of IRalrovoSerializable

    public string DefaultName
    {
      get { return GetType().Name; }
    }

    public Guid TypeId
    {
      // Returns the GUID from the SerializationGuid attribute on the runtime type.
      get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
    }

    public void ReadFrom(IReader reader)
    {
        ResourceInfo = reader.ReadListOfObjects<HmiResourceInfo>(DocumentNamespace, "ResourceInfo");
        // Passes null as the extra argument because WriteTo may have skipped this entry; the cast
        // gives null for any other type.
        AssociatedSourceReference = reader.ReadAbstractObject(DocumentNamespace, "AssociatedSourceReference", null) as IDeferredReference;
        Page = reader.ReadAbstractObject(DocumentNamespace, "Page") as GraphicEditorPageBase;
    }

    public void WriteTo(IWriter writer)
    {
        writer.WriteListOfObjects(DocumentNamespace, "ResourceInfo", ResourceInfo);
        // A reference that is not IRalrovoSerializable is skipped rather than written, and loads
        // back as null.
        if (AssociatedSourceReference is IRalrovoSerializable) writer.WriteAbstractObject(DocumentNamespace, "AssociatedSourceReference", AssociatedSourceReference as IRalrovoSerializable);
        // A null Page is not written, yet ReadFrom reads Page without the null argument used for
        // the source reference.
        if (Page != null) writer.WriteAbstractObject(DocumentNamespace, "Page", Page);
    }

    #endregion
  }
}
