/*
 * Defines the collection behind the contexts element: each child element named context becomes a
 * MonitoringContext, and the configuration system keys the collection by that element's Key. An
 * element that is not a MonitoringContext gets a null key.
 */
using System.Configuration;

namespace RALROVO.StatServer.Shared.Configuration
{
    [ConfigurationCollection(typeof(MonitoringContexts), AddItemName = "context")]
    public class MonitoringContexts : ConfigurationElementCollection
    {
        /// <summary>
        /// create element
        /// </summary>
        /// <returns></returns>
        protected override ConfigurationElement CreateNewElement()
        {
            return new MonitoringContext();
        }
        
        /// <summary>
        /// get element key
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        protected override object GetElementKey(ConfigurationElement element)
        {
            var e = element as MonitoringContext;
            if (e != null)
            {
                return e.Key;
            }
            return null;
        }
    }
}
