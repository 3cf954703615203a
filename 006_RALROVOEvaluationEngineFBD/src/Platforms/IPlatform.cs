using System;

namespace RALROVO.EvaluationEngine.FBD.Platforms
{
    /// <summary>
    /// This is an interface that has to be implemented by the structure
    /// that carries platform generation parameters
    /// </summary>
    public interface IPlatform
    {
        /// <summary>
        /// Identifies the platform; Name and Description are for display.
        /// </summary>
        Guid GUID
        {
            get;
        }
        String Name
        {
            get;
        }
        String Description
        {
            get;
        }

        ICapabilities Capabilities
        {
            get;
        }
    }
}
