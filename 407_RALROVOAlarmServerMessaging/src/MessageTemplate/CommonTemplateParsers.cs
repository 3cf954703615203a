/*
 * Renders part of a point's path inside a message template. The path comes from
 * context.GetPointPath for the first point in context.Actual and is split on '/'. The reversed
 * parser keeps the last Size segments, the other keeps the first Size, and both join them back
 * with '/'. Size is parsed from the template parameter, and a parameter that is not an integer
 * gives int.MaxValue, which keeps the whole path.
 */
using System;
using System.Linq;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Definition;
using RALROVO.JalmeDor.Domain.Shared;
using Contract = System.Diagnostics.Contracts.Contract;

namespace RALROVO.AlarmServer.Messaging.MessageTemplate
{
    public class PathPartRevTemplateParser<T> : MessageTemplateParser<T> where T : MessageTemplateContext, new()
    {
        private int m_Size;
        /// <summary>
        /// velikost vypluho v  nazvu skupin
        /// </summary>
        public int Size
        {
            get { return m_Size; }
            private set { m_Size = value; }
        }
        public override string ToString(T context)
        {
            // Uses only the first actual point. First() throws InvalidOperationException when
            // Actual is empty.
            var path = context.GetPointPath(context.Actual.First()).Split('/');
            // Reverse, Take, Reverse keeps the last Size segments in their original order:
            // "a/b/c/d" with Size 2 gives "c/d".
            return string.Join("/", path.AsEnumerable().Reverse().Take(Size).Reverse().ToArray());
        }
        /// <summary>
        /// Leaves Size at 0, so ToString always returns an empty string.
        /// </summary>
        public PathPartRevTemplateParser(TokenDictionary dict, string template) : base(dict, template)
        { }

        public PathPartRevTemplateParser(TokenDictionary dict, string template, string param)
            : base(dict, template)
        {
            // A failed TryParse first sets m_Size to 0, and Size is then raised to int.MaxValue.
            // An explicit "0" or a negative number stays as it is and yields an empty result.
            if (!int.TryParse(param, out m_Size))
            {
                Size = int.MaxValue;
            }
        }
    }

    public class PathPartTemplateParser<T> : MessageTemplateParser<T> where T : MessageTemplateContext, new()
    {
        private int m_Size;
        /// <summary>
        /// velikost vypluho v  nazvu skupin
        /// </summary>
        public int Size
        {
            get { return m_Size; }
            private set { m_Size = value; }
        }
        public override string ToString(T context)
        {

            var path = context.GetPointPath(context.Actual.First()).Split('/');
            // Keeps the first Size segments: "a/b/c/d" with Size 2 gives "a/b".
            return string.Join("/", path.Take(Size).ToArray());
        }


        /// <summary>
        /// Without a parameter, Size stays 0 and the result is empty.
        /// </summary>
        public PathPartTemplateParser(TokenDictionary dict, string template)
            : base(dict, template)
        { }

        public PathPartTemplateParser(TokenDictionary dict, string template, string param)
            : base(dict, template)
        {
            // A non-numeric parameter gives int.MaxValue, so Take keeps every segment and the full
            // path is returned.
            if (!int.TryParse(param, out m_Size))
            {
                Size = int.MaxValue;
            }
        }
    }
}
