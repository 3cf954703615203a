/*
 * Base for alarm point filters that turn groups of points (Input) into groups (Output); every read
 * of Output runs GetOutput anew.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing.Filters
{
  using RALROVO.AlarmServer.Shared.Definition;

  internal abstract class MessageApFilter : ICloneable
  {
    protected abstract IEnumerable<IEnumerable<AlarmPoint>> GetOutput();

    public EngineTemplateContext Context { get; set; }
    public IEnumerable<IEnumerable<AlarmPoint>> Input { get; set; }
    public IEnumerable<IEnumerable<AlarmPoint>> Output { get { return GetOutput(); } }

    public virtual object Clone()
    {
      // Shallow copy with Input cleared, so a shared template filter can start a fresh chain
      // without its old input.
      MessageApFilter clone = (MessageApFilter)MemberwiseClone();
      clone.Input = null;
      return clone;
    }

  }
}
