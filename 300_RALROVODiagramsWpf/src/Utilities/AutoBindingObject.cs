using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Reflection;

namespace RALROVO.Diagrams.Wpf.Utilities
{
    /// <summary>
    ///Je to objekt ktory si sam vie zautomatizovat bindovanie dependency properties. 
    ///Namiesto binodavania v xaml-e pouzijeme toto: 
    ///budeme potrebovat MultiBinding. aby sme vedeli definovat value-converter ktory dostane on jej 
    ///parametre konvertor hodnoty ktoru spravi z tych co mu pride by mohol byt kontruktorovy parameter
    ///viac bindovanych propertis.
    ///</summary>
    ///<remarks>potom na konci tak bindovania to nasetuje ten bind, no pri tomto postupe to tam musim
    ///mat uz natvrdo nadratovane bindovanie excpliciteyl s endom takym a takym</remarks>
    [Obsolete("this class has still not really fully considered functionality", false)]
    public class AutoBindingObject : DependencyObject
    {

        /// <summary>
        /// Marker for DependencyProperty fields that Bind should collect.
        /// </summary>
        public class PropertyAutobindEnabled : Attribute {}

        public virtual void Unbind(DependencyObject o)
        {
            BindingOperations.ClearAllBindings(o);
        }

        List<DependencyProperty> m_props = new List<DependencyProperty>();

        public virtual void Bind(DependencyObject o)
        {
            // GetFields without flags returns only public fields, including static ones, so only
            // public static DependencyProperty fields are found. Calling Bind twice adds
            // duplicates to m_props.
            foreach (FieldInfo fi in o.GetType().GetFields())
            {
                if ((fi.FieldType == typeof(DependencyProperty)) &&
                    (fi.GetCustomAttributes(typeof(PropertyAutobindEnabled), false).Length != 0))
                {
                    // For a static field the instance argument is ignored.
                    m_props.Add((DependencyProperty)fi.GetValue(o));
                }
            }
        }

    }
}
