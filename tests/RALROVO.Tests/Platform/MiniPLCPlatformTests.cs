/*
 * Builds a tiny function-block schema in memory, generates MiniPLC code for it through the IDE
 * platform extension, and checks either the binary program image or the error it produces. Compile
 * is the shared path. It wires three double variables through two nodes and initializes the
 * evaluation for compilation. It then passes the evaluation's own GenerateCode to the extension as
 * a delegate. One test walks the image field by field with a BinaryReader, down to its last byte.
 * The other swaps the second link for a block the platform lacks and expects an error naming it
 * and no image.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using RALROVO.AlvoTix.Platforms.IDEExtension;
using RALROVO.AlvoTix.Platforms.MiniPLC;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using Xunit;

namespace RALROVO.Tests.Platform
{
    public class MiniPLCPlatformTests
    {
        /// <summary>A block the MiniPLC platform doesn't list among its supported blocks.</summary>
        class B999_UnknownNode : VariableBindingNode
        {
            /// <summary>
            /// The base class gets the source, the destination and a fresh GUID, and nothing is
            /// overridden, so this block behaves like a plain binding and differs only in its type
            /// name.
            /// </summary>
            public B999_UnknownNode(IVariable s, IVariable d) : base(s, d, Guid.NewGuid()) { }
        }

        /// <summary>a -> b -> c as two links of one schema, compiled as the IDE's CompileOnPlatform does.</summary>
        static (Evaluation, ICodeGeneratorOutput, CodeGeneratorCreationParameters) Compile(Func<IVariable, IVariable, FunctionNode> second_link)
        {
            // Only a starts non-zero, so a is the source that the first link copies into b.
            var a = new DoubleVariable("a", "", Guid.NewGuid(), 5.0);
            var b = new DoubleVariable("b", "", Guid.NewGuid(), 0.0);
            var c = new DoubleVariable("c", "", Guid.NewGuid(), 0.0);
            var a_to_b = new VariableBindingNode(a, b, Guid.NewGuid());
            // b records a_to_b as the node that drives it; c is given no parent here.
            b.ParentNode = a_to_b;
            var expressions = new ExpressionItemsList("main");
            expressions.AddExpression("a_to_b", a_to_b);
            // The caller's factory builds the b to c node, so each test picks its block type while
            // the first link stays a plain binding.
            expressions.AddExpression("b_to_c", second_link(b, c));
            var group = new ExpressionGroup("group");
            group.AddExpressionsList(expressions);
            var evaluation = new Evaluation();
            evaluation.ExpressionGroups.AddGroup(group);
            // All three variables go into storage keyed by their GUIDs; the first test expects
            // them numbered 0, 1, 2 in the order the blocks meet them.
            foreach (var v in new[] { a, b, c })
                evaluation.Variables.InsertVariable(v.GUID, new VariableItem(v));
            // Expressions are initialized for compilation before code generation runs.
            evaluation.InitializeExpressions(InitializationReason.Compilation, null);

            // The parameters start from default, so any field not set below keeps its zero value.
            CodeGeneratorCreationParameters parameters = default;
            parameters.VariableStorage = evaluation.Variables;
            parameters.ProjectGUID = Guid.NewGuid();
            parameters.ProjectName = "tiny";
            // Messages from code generation land in the evaluation's CompilerResults, which the
            // unsupported-block test searches for the error.
            parameters.CompilerOutputResults = evaluation.CompilerResults;
            IIDEPlatformExtension extension = new IDEPlatformExtension();
            // a project's MiniPLC settings: generate only the used variables
            var settings = new MiniPLCIDEPlatformParameters(true, "", "", "", "");
            // The parameters are returned alongside so a test can compare the project GUID written
            // into the image.
            return (evaluation, extension.GenerateCode(parameters, settings, new CodeGeneratorUserDelegate(evaluation.GenerateCode)), parameters);
        }

        [Fact]
        public void CompilesATinyProgramIntoTheImageOfItsLinks()
        {
            // Both links are plain bindings, so the image should hold two identical block records
            // in each pass.
            var (_, output, parameters) = Compile((b, c) => new VariableBindingNode(b, c, Guid.NewGuid()));

            Assert.True(output.CodeSuccessfullyCompiled);
            // Header layout as read here: 21 ASCII bytes of signature, an Int16 equal to 1, the
            // 16-byte project GUID, then an Int64 that is skipped.
            var r = new BinaryReader(new MemoryStream(output.CodeImage));
            Assert.Equal("MiniPLC program image", Encoding.ASCII.GetString(r.ReadBytes(21)));
            Assert.Equal(1, r.ReadInt16());
            Assert.Equal(parameters.ProjectGUID, new Guid(r.ReadBytes(16)));
            r.ReadInt64();
            // Strings are Int16 length-prefixed ASCII; the project name "tiny" comes back as
            // length 4 followed by its bytes.
            Assert.Equal("tiny", Encoding.ASCII.GetString(r.ReadBytes(r.ReadInt16())));
            // A second length-prefixed string and another Int64 are skipped unchecked.
            r.ReadBytes(r.ReadInt16()); r.ReadInt64();

            // Variable table: an Int32 count, then per entry its Int32 index (which must equal its
            // position), 17 skipped bytes and a length-prefixed name.
            var names = new string[r.ReadInt32()];
            for (int i = 0; i < names.Length; i++)
            {
                Assert.Equal(i, r.ReadInt32());
                r.ReadBytes(17);
                names[i] = Encoding.ASCII.GetString(r.ReadBytes(r.ReadInt16()));
            }
            // only the used variables (the default), numbered as the blocks met them
            Assert.Equal(new[] { "a", "b", "c" }, names);

            // initialization and evaluation pass: the source link first, each with (src) -> (dst) indexes
            for (int pass = 0; pass < 2; pass++)
            {
                // Each pass starts with an Int32 block count, which is 2 for the two links.
                Assert.Equal(2, r.ReadInt32());
                foreach (var (src, dst) in new[] { (0, 1), (1, 2) })
                {
                    // Each block record is its length-prefixed type name, 16 skipped bytes, then
                    // three index lists, each an Int16 count followed by Int32 indexes: one entry
                    // for the source, an empty list, and one for the destination.
                    Assert.Equal("VariableBindingNode", Encoding.ASCII.GetString(r.ReadBytes(r.ReadInt16())));
                    r.ReadBytes(16);
                    // For the second link the source is 1, so b's index is reused as its input,
                    // showing how the links chain through table indexes.
                    Assert.Equal(1, r.ReadInt16()); Assert.Equal(src, r.ReadInt32());
                    Assert.Equal(0, r.ReadInt16());
                    Assert.Equal(1, r.ReadInt16()); Assert.Equal(dst, r.ReadInt32());
                }
            }
            // Ending exactly at the stream's length proves no trailing data follows the second
            // pass.
            Assert.Equal(r.BaseStream.Length, r.BaseStream.Position);
        }

        [Fact]
        public void ABlockThePlatformDoesNotSupportIsACompilerErrorAndNoImage()
        {
            // Only the second link uses the unknown block; the first is still a supported binding.
            var (evaluation, output, _) = Compile((b, c) => new B999_UnknownNode(b, c));

            Assert.False(output.CodeSuccessfullyCompiled);
            Assert.Null(output.CodeImage);
            // The error must name the block's type, so the message is matched by substring against
            // the class name.
            Assert.Contains(evaluation.CompilerResults.Cast<CompilerMessage>(), m => m.MessageType == CompilerMessageType.Error
                && m.Message.Contains("B999_UnknownNode"));
        }
    }
}
