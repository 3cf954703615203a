/*
 * Loads a resource dictionary once, in the static constructor, from XAML embedded in the assembly,
 * and looks resources up in it by key.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace RALROVO.Diagrams.Wpf
{
    [Obsolete("this class will be removed in the future")]
    public static class ResourcesHelper
    {
        static ResourceDictionary m_Dictionary;

        public static object GetResource(string id)
        {
            return m_Dictionary[id];
        }
        static ResourcesHelper()
        {
            m_Dictionary = new ResourceDictionary();
            Stream fs = typeof(ResourcesHelper).Assembly.GetManifestResourceStream("RALROVO.Diagrams.Wpf.Resources.dictionary1.xaml");
            object loaded = XamlReader.Load(fs);
            // If the loaded XAML root is not a ResourceDictionary, an empty dictionary is kept, so
            // every GetResource call returns null.
            if (loaded is ResourceDictionary)
                m_Dictionary = (ResourceDictionary)loaded;
            else
                m_Dictionary = new ResourceDictionary();
        }

    }

}
