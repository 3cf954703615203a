using WpfSetup.Controller;
using WpfSetup.Model.Requirements.Resolvers.Model;

namespace WpfSetup.Model.Requirements.Resolvers
{
    /// <summary>
    /// Resolves a port a Windows service of the suite listens on: a free port passes; a busy one is
    /// Claimed when the product is recorded as installed and its service exists (it holds its own
    /// port), else it is an error.
    /// </summary>
    public static class ServiceResolver
    {
        public static ResolverResult RegistryServicePortMethod(string productName, string serviceName, int port)
        {
            if (NetworkController.CheckPortConnection(port))
                return new ResolverResult { Result = RequirementResult.Success, Hint = $"Port {port} is free." };

            if (RegistryController.GetProductIsInstalled(productName) && ServiceController.IsServiceExists(serviceName))
                return new ResolverResult { Result = RequirementResult.Claimed, Hint = $"Port {port} is used by {productName}." };

            return new ResolverResult { Result = RequirementResult.Error, Hint = $"Port {port} is used by another application." };
        }
    }
}
