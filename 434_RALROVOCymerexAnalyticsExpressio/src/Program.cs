/*
 * Main calls ModuloCarpetTest directly, so NUnit's Ignore attribute on it has no effect.
 */
namespace RALROVO.Cymerex.Analytics.Expressions.UnitTests
{
    class Program
    {
        static void Main(string[] args)
        {
            var test = new BasicStructuresTests();
            test.ModuloCarpetTest();
        }
    }
}
