/*
 * Maps BACnet object type keys to numeric ids, loaded once by the static constructor from the
 * embedded ObjTypes.txt resource. Each line is split on semicolons, and its first field must parse
 * as an unsigned integer. Every field on that line, including the number text itself, becomes a
 * key for that id. Lookups therefore work by number text or by any listed name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class BacnetHelpers
    {
        static Dictionary<string, uint> m_ObjectTypesMapping;

        static BacnetHelpers()
        {
            m_ObjectTypesMapping = new Dictionary<string, uint>();

            var assm = Assembly.GetExecutingAssembly();

            var resourceName = "RALROVO.SharkPLC.IDE.Resources.ObjTypes.txt";

            string content;

            using (var stream = assm.GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream))
            {
                content = reader.ReadToEnd();
            }

            // Blank lines are removed by the split; for a key that repeats across lines, the later
            // line overwrites the earlier one.
            foreach (var line in content.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line != null)
                {
                    var values = line.Split(';');

                    if (values != null && values.Length >= 1)
                    {
                        uint nObjectId;

                        // A line whose first field is not an unsigned integer is skipped entirely.
                        // For example, "5;Foo;Bar" maps "5", "Foo" and "Bar" to 5.
                        if (uint.TryParse(values[0], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out nObjectId))
                        {
                            foreach (var value in values)
                            {
                                m_ObjectTypesMapping[value] = nObjectId;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lookup is an exact, case-sensitive dictionary match; any key not in the table yields
        /// 1000.
        /// </summary>
        public static uint GetObjectTypeID(string obj)
        {
            uint objectTypeId;

            if (m_ObjectTypesMapping.TryGetValue(obj, out objectTypeId))
            {
                return objectTypeId;
            }

            return 1000;
        }
    }
}
