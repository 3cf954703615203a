/*
 * Keeps a process-wide registry of color schemes keyed by name, filled once by the static
 * constructor. It deserializes each *.colors file in the Gui folder next to the executing assembly
 * and skips any file that throws. It then loads the embedded default.colors resource under the key
 * "default", replacing any file-based entry of that name. GetScheme returns null for unknown
 * names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using RALROVO.AlvoTix.IDE.GadgetVisualAttributes;

namespace RALROVO.AlvoTix.IDE
{
    public static class ColorSchemeAccess
    {
        static Dictionary<string, PLCSchemaVisualAttributes> m_ColorSchemes = new Dictionary<string, PLCSchemaVisualAttributes>();
        static readonly string SettingsFolder;

        public static IEnumerable<PLCSchemaVisualAttributes> ColorSchemes
        {
            get { foreach(PLCSchemaVisualAttributes va in m_ColorSchemes.Values) yield return va; }
        }

        public static IEnumerable<string> ColorSchemeNames
        {
            get { foreach (string s in m_ColorSchemes.Keys) yield return s; }
        }

        public static int Count
        {
            get { return m_ColorSchemes.Values.Count; }
        }

        public static PLCSchemaVisualAttributes GetScheme(string name)
        {
            if (m_ColorSchemes.ContainsKey(name))
                return m_ColorSchemes[name];
            return null;
        }

        static ColorSchemeAccess()
        {
            // Advances only after a successful Add, so fallback names stay consecutive even when
            // some files fail.
            int index = 0;

            SettingsFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Gui");
            // If the Gui folder is missing, GetFiles throws and the exception is swallowed,
            // leaving only the default scheme.
            try
            {
                foreach (string file_name in Directory.GetFiles(SettingsFolder, "*.colors"))
                {
                    if (File.Exists(file_name))
                    {
                        try
                        {
                            PLCSchemaVisualAttributes va = null;
                            using (FileStream fs = new FileStream(file_name, FileMode.Open, FileAccess.Read))
                            {
                                XmlSerializer ser = new XmlSerializer(typeof(PLCSchemaVisualAttributes));
                                va = (PLCSchemaVisualAttributes)ser.Deserialize(fs);
                                // Rebuilds the pens and brushes from the deserialized values
                                // before the scheme is stored.
                                va.UpdatePens();
                                va.UpdateBrushes();
                            }
                            // Opens the file a second time only to read the root element's name
                            // attribute, which becomes the dictionary key.
                            using (FileStream fs = new FileStream(file_name, FileMode.Open, FileAccess.Read))
                            {
                                XmlReader reader = new XmlTextReader(fs);
                                reader.MoveToContent();
                                string name = reader.GetAttribute("name");
                                // Without a name, the key is "Color Scheme - " plus the index,
                                // e.g. "Color Scheme - 2" for the third loaded file. A name
                                // already in use makes Add throw, and that file is dropped by the
                                // catch.
                                if (name != null)
                                    m_ColorSchemes.Add(name, va);
                                else
                                    m_ColorSchemes.Add("Color Scheme - " + index.ToString(), va);
                            }
                            index++;
                        }
                        catch (Exception) { }
                    }
                }
            }
            catch (Exception) { }
            // This step runs outside any try, so an exception here fails the type's
            // initialization.
            using (Stream stream = ResourceAccess.GetGeneralResource("default.colors"))
            {
                XmlSerializer ser = new XmlSerializer(typeof(PLCSchemaVisualAttributes));
                PLCSchemaVisualAttributes va = (PLCSchemaVisualAttributes)ser.Deserialize(stream);
                va.UpdatePens();
                va.UpdateBrushes();
                // Loaded last so the built-in default overrides any file whose name attribute is
                // "default".
                if (m_ColorSchemes.ContainsKey("default")) m_ColorSchemes["default"] = va;
                else m_ColorSchemes.Add("default", va);
            }

        }
    }
}
