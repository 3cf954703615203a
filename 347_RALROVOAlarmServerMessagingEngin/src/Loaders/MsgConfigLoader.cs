/*
 * Abstract base for loaders of engine parts: it keeps the alarm server client and client
 * definition given at construction, while subclasses supply Changed and the Load method that
 * returns the parts.
 */
using System.Collections.Generic;
using RALROVO.AlarmServer.Messaging.Definition;
using RALROVO.AlarmServer.ServerAccess;

namespace RALROVO.AlarmServer.Messaging.EngineV2.Loaders
{
  public abstract class MsgConfigLoader
  {
    protected readonly ClientDefinition ClientDefinition;
    public AlarmServerClient AlarmServerClientAcces
    {
      get { return AlarmServerClient;}
    }
    protected readonly AlarmServerClient AlarmServerClient;

    public MsgConfigLoader(AlarmServerClient alarmServerClient, ClientDefinition def)
    {
      AlarmServerClient = alarmServerClient;
      ClientDefinition = def;
    }

    public abstract bool Changed();
    public abstract IEnumerable<EnginePart> Load();



  }
}
