/*
 * Describes the StringInput core with the display name "String input" and creates StringInput
 * instances from a list of creation parameters.
 */
using System;


using RALROVO.Core;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Extensions.Reflection;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Resource;

using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Derivates;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DataPoints;

using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;

namespace RALROVO.SCADA.Data.BasicDPCores
{
  public class StringInputDescription : DPCoreDescription
  {
    public StringInputDescription() : base("String input") { }

    public override DPCore CreateInstance(params object[] creationParameters)
    {
      // The first creation parameter must be the owning data point; an empty array throws, and a
      // value that is not a DataPoint becomes null.
      return new StringInput(creationParameters[0] as DataPoint);
    }
  }
}
