using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace RALROVO.Core.Persistence.Json
{
    // What the writing half calls but lacked: two IWriter members, laid out as its other lists
    // and values are, and the generic type attribute, written as RalrovoXmlSerializer writes it.
    public partial class RalrovoJsonSerializer
    {
        /// <summary>
        /// A list of plain values: an array of {elementKeyName: value} objects, null items as the
        /// null marker.
        /// </summary>
        public void WriteListOfValues<T>(string ns, string listKeyName, string elementKeyName, IEnumerable<T> vals)
        {
            if (vals == null)
            {
                throw new ArgumentNullException("serialized list must not be null");
            }

            var elements = new JArray();
            m_CurrentElement.Add(new JProperty(EnsureNamespaceAndGetFqName(ns, listKeyName), elements));
            foreach (T val in vals)
            {
                if (val == null)
                {
                    elements.Add(new JValue(NullElementName));
                    continue;
                }
                var element = new JObject();
                element.Add(new JProperty(EnsureNamespaceAndGetFqName(ns, elementKeyName), ConvertValue(val) ?? (object)val));
                elements.Add(element);
            }
        }

        /// <summary>
        /// The JSON object being written, for T = JObject; otherwise null.
        /// </summary>
        public T CreateWriter<T>() where T : class
        {
            return m_CurrentElement as T;
        }

        /// <summary>
        /// The assembly-qualified type name without version, culture and public key token.
        /// </summary>
        private string CreateGenericAttributeValue(Type t)
        {
            string result = t.AssemblyQualifiedName + " ";
            foreach (string rem in new List<string> { ", Version", ", Culture", ", PublicKeyToken" })
            {
                int start;
                while ((start = result.IndexOf(rem)) > -1)
                {
                    int end = result.IndexOfAny(new[] { ',', ']', ' ' }, start + 3);
                    result = result.Remove(start, end - start);
                }
            }
            return result;
        }
    }
}
