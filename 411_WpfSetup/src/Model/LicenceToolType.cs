namespace WpfSetup.Model
{
    /// <summary>
    /// Enumerates types of product - licence controllers 
    /// </summary>
    public enum LicenceToolType
    {
        ZalnofenLicenceTool,
        JalmeDorLicenceTool
    }
}
