/*
 * Holds a message's subject, text, routing targets and a metadata store keyed by a string or, when
 * no key is given, by the type argument. A copy made with the copying constructor links the
 * original as BaseMessage and looks there when its own store lacks a key, so metadata is inherited
 * rather than copied.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

namespace RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing
{
  public class MessageDefinition
  {
    public string Subject;
    public string Text;
    public MessageDefinition BaseMessage { get; private set; }

    public string PreferredGateId;
    public object Originator;
    public UserInfo TargetUser { get { return Target as UserInfo; } }
    public UserInfo OriginatorUser { get { return Originator as UserInfo; } }

    public object Target;
    public Type PreferredGateType;
    public T TryGetMetadata<T>(string key = null) where T : class
    {
      object result;
      // A key found locally wins even when its value is null; a missing key with no base message
      // gives null.
      if (!m_Dictionary.TryGetValue((object)key ?? typeof(T), out result) && BaseMessage != null)
        return BaseMessage.TryGetMetadata<T>(key);
      return (T)result;
    }

    public T TryGetMetadata<T>(string key, T def) where T : struct
    {
      object result;
      if (!m_Dictionary.TryGetValue((object)key ?? typeof(T), out result) && BaseMessage != null)
        return BaseMessage.TryGetMetadata<T>(key, def);

      // A missing or null entry unboxes to an empty nullable, so def is returned.
      T? resultType = (T?)result;
      return !resultType.HasValue ? def : resultType.GetValueOrDefault();
    }

    public void SetMetadata<T>(string key = null, T metadata = default(T))
    {
      m_Dictionary[(object)key ?? typeof(T)] = metadata;
    }
    private Dictionary
      <object, object> m_Dictionary = new Dictionary<object, object>();

    public MessageDefinition()
    {
    }

    public MessageDefinition(MessageDefinition def)
    {
      BaseMessage = def;
      Text = def.Text;
      Target = def.Target;
      Subject = def.Subject;
      PreferredGateType = def.PreferredGateType;
      PreferredGateId = def.PreferredGateId;
      Originator = def.Originator;
    }
  }
}
