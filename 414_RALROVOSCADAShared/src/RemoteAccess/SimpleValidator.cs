using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Jednoduchá validační třída sbírající vzniklé zprávy.
    /// </summary>
    public class SimpleValidator
    {
        /// <summary>
        /// Created lazily, so a validator that records nothing allocates no list.
        /// </summary>
        private List<string> m_Messages;

        /// <summary>
        /// Vrací true, pokud je v zachycený alespoň jeden validační problém.
        /// </summary>
        public bool AnyMessage => m_Messages != null && m_Messages.Count > 0;

        /// <summary>
        /// Vrací řetězec reprezentující všechny zachyceny validační problémy. Pokud nejsoou žádné, vrací null.
        /// </summary>
        /// <returns></returns>
        public string BuildMessage()
        {
            if (!AnyMessage)
            {
                return null;
            }
            // Messages are joined with CRLF in the order they were added.
            return string.Join("\r\n", m_Messages);
        }

        /// <summary>
        /// Přidá do seznamu další zprávu o problému.
        /// </summary>
        /// <param name="messageFormat"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public SimpleValidator Add(string messageFormat, params object[] args)
        {
            if (m_Messages == null)
            {
                m_Messages = new List<string>();
            }
            // The text goes through string.Format, so literal braces in a message must be doubled.
            m_Messages.Add(string.Format(messageFormat, args));
            return this;
        }

        /// <summary>
        /// Vytvoří a vrací nový objekt SimpleValidator a přidá do něj danou zprávu.
        /// </summary>
        /// <param name="firstMessageFormat"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static SimpleValidator Init(string firstMessageFormat, params object[] args)
        {
            var validator = new SimpleValidator();
            validator.Add(firstMessageFormat, args);
            return validator;
        }

        /// <summary>
        /// Vrací nový objekt typu SimpleValidator, který je naplněn daty validace zadaného dat.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static SimpleValidator Validate(string path, ISimpleValidatable data)
        {
            var validator = new SimpleValidator();
            // data must not be null; the validator is returned even when it is empty.
            data.SimpleValidate(path, validator);
            return validator;
        }
    }
}
