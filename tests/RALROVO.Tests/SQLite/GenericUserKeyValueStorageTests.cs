using System;
using System.IO;
using RALROVO.Core.Persistence.Remote;
using RALROVO.Storage.Snippets.SQLite;
using Xunit;

namespace RALROVO.Tests.SQLite
{
    public class GenericUserKeyValueStorageTests
    {
        // The store checks the module licence (AutoLicenceCheck -> ProductLicense) when the type is
        // first used. No licence lies beside the tests and none is made, so it refuses before any
        // SQLite file is opened; storing and reading cannot be reached without a vendor-signed licence.
        [Fact]
        public void StoreAndRead_WithoutLicence_IsRefused()
        {
            var dir = Path.Combine(Path.GetTempPath(), "kvp_" + Guid.NewGuid().ToString("N"));
            var user = Guid.NewGuid();

            var ex = Assert.Throws<TypeInitializationException>(() =>
            {
                var storage = new GenericUserKeyValueStorage(dir);
                storage.SetUserData(user, new[] { new SimpleKeyValuePair("theme", "dark") }).GetAwaiter().GetResult();
                storage.GetUserData(user, new[] { "theme" }, null).GetAwaiter().GetResult();
            });

            var refusal = ex.GetBaseException();
            Assert.IsType<UnauthorizedAccessException>(refusal);
            Assert.Equal("The product is not correctly licensed.", refusal.Message);
            Assert.False(Directory.Exists(dir));
        }
    }
}
