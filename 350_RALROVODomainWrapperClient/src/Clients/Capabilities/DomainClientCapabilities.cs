/*
 * Maps method names, matched without regard to case, to entries whose output property names are
 * compared case-sensitively. IDomainClient.GetCapabilities returns one of these maps.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.DomainWrapper.Client.Clients.Capabilities
{
public class DomainClientCapabilities
{
  public Dictionary<string, Method> Methods { get; set; } = new Dictionary<string, Method>(StringComparer.OrdinalIgnoreCase);

  public class Method
  {
    public string Name { get; set; }

    public HashSet<string> OutputProperties { get; set; } = new HashSet<string>();
  }
}
}
