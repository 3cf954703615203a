/*
 * Holds one EDE row as a map from parameter id to raw text, using the caller's dictionary itself
 * rather than a copy, so later changes to that dictionary show in the record. Values stay text and
 * are converted only when read.
 */
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Bacnet.Ede
{
    public class Record
    {
        private Dictionary<string, string> m_ParametersDictionary;

        public Record(Dictionary<string, string> parametersDictionary)
        {
            m_ParametersDictionary = parametersDictionary;
        }

        /// <summary>
        /// Converts through the TypeDescriptor converter for T. A missing id gives false and
        /// default(T), while text the converter cannot parse raises the converter's exception.
        /// </summary>
        public bool TryGetValue<T>(string parameterId, out T value)
        {
            value = default(T);
            if (m_ParametersDictionary?.ContainsKey(parameterId) ?? false)
            {
                string stringValue = m_ParametersDictionary[parameterId];
                System.ComponentModel.TypeConverter typeConverter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
                if (typeConverter != null)
                {
                    value = (T)typeConverter.ConvertFromString(stringValue);
                    return true;
                }
            }
            return false;
        }

        public void SetValue(string parameterId, string value)
        {
            if (m_ParametersDictionary.ContainsKey(parameterId))
            {
                m_ParametersDictionary[parameterId] = value;
                return;
            }
            m_ParametersDictionary.Add(parameterId, value);
        }

        public IEnumerable<string> GetParameterIds()
        {
            return m_ParametersDictionary?.Keys?.ToArray();
        }
    }
}
