namespace WpfSetup.Model
{
    /// <summary>A product served by IIS: after an installation that adds one, the web service is restarted.</summary>
    public interface IWebService
    {
    }
}
