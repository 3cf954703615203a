/*
 * Contract for a product configuration file that can be copied into a directory.
 */
using WpfSetup.Model.Setings;

namespace WpfSetup.Controller
{
    public interface IProductConfigurationService
    {
        string ConfigurationFileName { get; set; }

        bool CopyConfigurationToDirectory(string directoryPath);
        
    }
}
