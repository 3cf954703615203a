using RALROVO.Core.License;

namespace RALROVO.SCADA.Shared.Plugins
{
    /// <summary>
    /// Module description class. Abstract class which holds basic information such as Name or whether the module is licensed.
    /// </summary>
    public abstract class ModuleDescription<T>
    {
        /// <summary>
        /// Protected licence object for validating module use.
        /// </summary>
        protected static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();

        /// <summary>
        /// Abstract descriptions are created per module type; the licence check is static and
        /// shared by all descriptions of the same T.
        /// </summary>
        private string m_Name;

        /// <summary>
        /// Return created object.
        /// </summary>
        public abstract T CreateInstance(params object[] creationParameters);

        /// <summary>
        /// Ctor of module description. 
        /// </summary>
        public ModuleDescription(string name)
        {
            // No validation is done, so the name may be null or empty.
            m_Name = name;
        }

        /// <summary>
        /// Name of module description.
        /// </summary>
        public string Name { get => m_Name; set => m_Name = value; }
    }
}
