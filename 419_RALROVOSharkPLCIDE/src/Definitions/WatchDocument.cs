/*
 * Serializes a watch list as a sequence of watch items under the SharkIDE2 XML namespace,
 * identified by a fixed serialization GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
  [SerializationGuidAttribute("B31D816E-14DF-409E-8565-605A61D39509")]
  public class WatchDocument : IRalrovoSerializable
  {
    public const string XML_NODE_watchDocument = "watchDocument";
    public const string XML_NODE_watchItems = "watchItems";

    public IEnumerable<WatchItem> WatchItems { get; internal set; }

    public WatchDocument()
    {
      
    }

    public String DefaultName { get { return XML_NODE_watchDocument; } }

    public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(typeof(WatchDocument)); } }

    public void WriteTo(IWriter writer)
    {
      // A null or empty WatchItems writes nothing. Count() enumerates the sequence once before it
      // is written.
      if (WatchItems?.Count() > 0)
        writer.WriteListOfObjects<WatchItem>(Constants.XML_NAMESPACE_SHARKIDE2, XML_NODE_watchItems, WatchItems);
    }

    public void ReadFrom(IReader reader)
    {
      // Each element is read under the name watchItem, which matches WatchItem.XML_NODE_watchItem.
      WatchItems = reader.ReadListOfObjects<WatchItem>(Constants.XML_NAMESPACE_SHARKIDE2, XML_NODE_watchItems, "watchItem");
    }
  }
}
