using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.Utilities;
using Xunit;

namespace RALROVO.Tests.SharkPlc
{
    public class ImageToLibTests
    {
        // 419 loads a library module with ImageToLib.ConvertToLibrary(Image.Parse(bytes)). The compiler
        // can't make the image (its grammar tables came empty, see CompilerTests, and the linker doesn't
        // ship), so the image is laid out as 257 reads it: a namespace "Lib" with
        //   FUNCTION_BLOCK Counter VAR_INPUT start : INT; VAR_OUTPUT count : INT;
        //   VAR RETAIN total : REAL; VAR CONSTANT limit : INT;
        // each field carrying the flags and metadata 390's backend writes for it (GetVariableSasmFlags).
        [Fact]
        public void FunctionBlockOfAnImageComesBackAsLibraryElement()
        {
            var fields = new (string name, uint type, int offset, Flags flags, Metadata meta)[]
            {
                ("start", 4, 0, Flags.In, Metadata.In),           // INT (Sint16)
                ("count", 4, 2, Flags.Out, Metadata.Out),
                ("total", 9, 4, Flags.Retain, Metadata.None),     // REAL (Float32)
                ("limit", 4, 8, Flags.None, Metadata.Constant),
            };

            var libs = ImageToLib.ConvertToLibrary(Image.Parse(FbImage("Lib", "Counter", fields)));

            var lib = libs.Single(l => l.NameIdentifier.Value == "Lib");
            var fb = Assert.IsType<FunctionBlockType>(Assert.Single(lib.DefaultNamespace.Children));
            Assert.Equal("Counter", fb.NameIdentifier.Value);
            var vars = fb.Variables.ToDictionary(v => v.NameIdentifier.Value);
            Assert.Equal(Variable.Kind.In, vars["start"].VarKind);
            Assert.Equal(Variable.Kind.Out, vars["count"].VarKind);
            Assert.Same(ElementaryType.Real, vars["total"].Type);
            Assert.Equal(Variable.Kind.Local, vars["total"].VarKind);    // retain is no direction
            Assert.Equal(Variable.AccessModifiers.Constant, vars["limit"].VarAccessModifiers);
            Assert.Equal(Variable.Kind.Local, vars["limit"].VarKind);
            // the compiler calls the block through its prototype: the input and the output only
            Assert.Equal(new[] { "start", "count" }, fb.Prototype.Variables.Select(v => v.NameIdentifier.Value));
        }

        // A function the image lists without a prototype has no library form: the namespace's library
        // comes back without it, not the whole conversion failing.
        [Fact]
        public void SectionWithoutLibraryFormIsLeftOut()
        {
            var libs = ImageToLib.ConvertToLibrary(Image.Parse(FbImage("Lib", "Counter", new (string, uint, int, Flags, Metadata)[0], "Orphan")));

            var lib = libs.Single(l => l.NameIdentifier.Value == "Lib");
            Assert.Equal("Counter", Assert.IsType<FunctionBlockType>(Assert.Single(lib.DefaultNamespace.Children)).NameIdentifier.Value);
        }

        private static byte[] FbImage(string ns, string fbName, (string name, uint type, int offset, Flags flags, Metadata meta)[] fields, string funcName = null)
        {
            var names = new[] { ns, fbName }.Concat(fields.Select(f => f.name)).Concat(funcName == null ? new string[0] : new[] { funcName }).ToList();
            var idents = new MemoryStream();
            var offsets = new List<uint>();
            foreach (var name in names)
            {
                offsets.Add((uint)idents.Length);
                var b = Encoding.Unicode.GetBytes(name + "\0");
                idents.Write(b, 0, b.Length);
            }
            var header = new byte[120 + ((idents.Length + 3) & ~3)];
            BitConverter.GetBytes((uint)idents.Length).CopyTo(header, 36);
            idents.ToArray().CopyTo(header, 120);
            var bw = new BinaryWriter(new MemoryStream());
            bw.Write(0x49494949u);
            bw.Write(header.Length);
            bw.Write(header);
            bw.Write((15u << 24) | 2u);                 // namespace: UID, name
            bw.Write(100u);
            bw.Write(offsets[0]);
            // function block: length, UID, name, namespace UID, size, field count, initializer count, fields
            bw.Write((6u << 24) | (1u << 31) | 0x2u | 0x4u | 0x8u | 0x40u | 0x200u);
            bw.Write(24 + 20 * fields.Length);
            bw.Write(200u);
            bw.Write(offsets[1]);
            bw.Write(100u);
            bw.Write(12);
            bw.Write(fields.Length);
            bw.Write(0);
            for (int i = 0; i < fields.Length; i++)
            {
                bw.Write(offsets[i + 2]);
                bw.Write(fields[i].type);
                bw.Write(fields[i].offset);
                bw.Write((uint)fields[i].flags);
                bw.Write((uint)fields[i].meta);
            }
            if (funcName != null)
            {
                bw.Write((18u << 24) | 0x2u | 0x4u);    // function: UID, name, namespace UID (no prototype)
                bw.Write(300u);
                bw.Write(offsets[names.Count - 1]);
                bw.Write(100u);
            }
            return ((MemoryStream)bw.BaseStream).ToArray();
        }
    }
}
