/*
 * Static access to the default e-mail and SMS templates and to the replacement tokens registered
 * in MessageConstructor. Its IRalrovoSerializable members all throw NotSupportedException, so
 * instances cannot be read, written or named through that interface.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.AlarmServer.Messaging.MessageTemplate;

namespace RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing
{
  public class MessageTemplate : IRalrovoSerializable
  {
    public static IEnumerable<string> ReplacementTokens
    {
      get
      {
        return MessageConstructor.ReplacementTokens;
      }
    }

    public static string DefaultTemplate
    {
      get
      {
        return m_DefaultPattern;
      }
    }

    public static string DefaultSmsTemplate
    {
      get
      {
        return m_DefaultSmsPattern;
      }
    }

    /// <summary>
    /// The token names in braces, such as source.ackid and ap.path, are ones registered in
    /// MessageConstructor; tab and newline escapes lay out the text.
    /// </summary>
    private static string m_DefaultPattern = "POZOR, ACHTUNG, BEWARE!!!\nSource\tID:{source.ackid#}\tPATH:{source.path#}\n{ap#AlarmPoint\tID:{ap.ackid#}\t\tPATH:{ap.path#}\t{ap.genericstate#}\t{ap.timestamp#}\t{ap.log#}\n}";
    private static string m_DefaultSmsPattern = "Alarm!!!\nsr\tID:{source.ackid#}\tPATH:{source.path#}\n{ap#AP\tID:{ap.ackid#}\tPATH:{ap.path#}\t{ap.genericstate#}\t{ap.timestamp#}\t{ap.log#}\n}";
    public string DefaultName
    {
      get { throw new NotSupportedException(); }
    }

    public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
    {
      throw new NotSupportedException();
    }

    public Guid TypeId
    {
      get { throw new NotSupportedException(); }
    }

    public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
    {
      throw new NotSupportedException();
    }
  }
}
