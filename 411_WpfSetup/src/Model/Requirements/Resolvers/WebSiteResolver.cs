using WpfSetup.Controller;
using WpfSetup.Model.Requirements.Resolvers.Model;

namespace WpfSetup.Model.Requirements.Resolvers
{
    /// <summary>
    /// Resolves the port of a web site of the suite: a free port passes; a busy one is Claimed when
    /// the product is recorded as installed (its IIS site holds the port), else it is an error.
    /// </summary>
    public static class WebSiteResolver
    {
        public static ResolverResult RegistryWebserverMethod(string productName, int port)
        {
            if (NetworkController.CheckPortConnection(port))
                return new ResolverResult { Result = RequirementResult.Success, Hint = $"Port {port} is free." };

            if (RegistryController.GetProductIsInstalled(productName))
                return new ResolverResult { Result = RequirementResult.Claimed, Hint = $"Port {port} is used by {productName}." };

            return new ResolverResult { Result = RequirementResult.Error, Hint = $"Port {port} is used by another application." };
        }
    }
}
