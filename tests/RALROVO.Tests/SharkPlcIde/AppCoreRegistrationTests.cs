using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using Xunit;

namespace RALROVO.Tests.SharkPlcIde
{
    /// <summary>
    /// The IDE's start composes every module's definition chunks; the base module (352) imports them
    /// as Lazy&lt;IDefinitionChunk, IIMetadataDefinitionMetadata&gt; and registers each for the item types
    /// its Definition attributes name, and all of them (global metadata) through the plain import.
    /// </summary>
    public class AppCoreRegistrationTests
    {
        public sealed class Chunk : IDefinitionChunk
        {
            public string Name;
            public override string ToString() { return Name; }
        }

        public sealed class SomeItem { }

        public static class ModuleDefinitions
        {
            [ItemDefinition, Definition("controller"), Definition(typeof(SomeItem))]
            public static readonly IDefinitionChunk ForItems = new Chunk { Name = "items" };

            [ItemDefinition]
            public static readonly IDefinitionChunk Global = new Chunk { Name = "global" };
        }

        public static class ModuleTasks
        {
            public static string Ran;

            [Task("deploy.setup", "deploy.compile")]
            public static void Setup(string parameters) { Ran = parameters; }
        }

        public sealed class BaseModuleImports
        {
            [ImportMany]
            public Lazy<Delegate, ITaskMetadata>[] Tasks = null;

            [ImportMany]
            public Lazy<IDefinitionChunk, RALROVO.ApplicationModel.Definitions.CompositionAttributes.IIMetadataDefinitionMetadata>[] AutoItems = null;

            [ImportMany]
            public Lazy<IDefinitionChunk>[] PAutoItems = null;
        }

        [Fact]
        public void DefinitionChunksAndTasksAreImportedWithTheirMetadata()
        {
            var container = new CompositionContainer(new TypeCatalog(typeof(ModuleDefinitions), typeof(ModuleTasks)));
            var imports = new BaseModuleImports();
            container.ComposeParts(imports);

            var typed = Assert.Single(imports.AutoItems);
            Assert.Equal("items", typed.Value.ToString());
            Assert.Equal(new[] { "controller", typeof(SomeItem).FullName }.OrderBy(x => x, StringComparer.Ordinal), typed.Metadata.ItemType.SelectMany(x => x).OrderBy(x => x, StringComparer.Ordinal));

            Assert.Equal(new[] { "global", "items" }, imports.PAutoItems.Select(x => x.Value.ToString()).OrderBy(x => x).ToArray());

            // a task body is imported as a delegate with its id and the tasks it runs after
            var task = Assert.Single(imports.Tasks);
            Assert.Equal("deploy.setup", task.Metadata.Id);
            Assert.Equal(new[] { "deploy.compile" }, task.Metadata.DependsOn);
            task.Value.DynamicInvoke("params");
            Assert.Equal("params", ModuleTasks.Ran);
        }

        [Fact]
        public void MenuPredicatesEvaluateTheCurrentSource()
        {
            object[] contexts = { new MenuClassContext("editor") };
            var source = MenuEnumerableSource.Create(() => contexts);

            var isEditor = source.Any(IsMenuClass.OfName("editor"));
            var isDialog = source.Any(IsMenuClass.OfName("dialog"));
            var isText = MenuPredicateExtensions.Any(source, x => x is string);

            Assert.True(isEditor.Evaluate());
            Assert.False(isDialog.Evaluate());
            Assert.True((isEditor | isDialog & isText).Evaluate());
            Assert.False((isDialog & isEditor).Evaluate());
            Assert.True((!isDialog).Evaluate());

            // the source is read again on each evaluation
            contexts = new object[] { "text" };
            Assert.False(isEditor.Evaluate());
            Assert.True(isText.Evaluate());
        }
    }
}
