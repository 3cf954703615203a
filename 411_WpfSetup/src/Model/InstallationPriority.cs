namespace WpfSetup.Model
{
    /// <summary>
    /// Priority numbers of installation sequences of components
    /// </summary>
    public enum InstallationPriority
    {
        Database = 1,
        Service_Highest = 30,
        Service_High = 50,
        Service_Normal = 70,
        Service_Low = 110,
        Normal = 200,
        Low = 250,
        Client = 600,
        WebClient = 1000
    
    }
}
