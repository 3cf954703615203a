/*
 * Checks how saved initial values are merged into, and compared with, an image's values, using
 * sections built without their constructors and filled in through reflection, in the shape the
 * parser leaves them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.Utilities;
using Xunit;

namespace RALROVO.Tests.SharkImage
{
    /// <summary>
    /// The IDE's merge of saved initial values into an image's values (250), on sections made as the parser
    /// leaves them.
    /// </summary>
    public class InitValHelpersTests
    {
        static T Section<T>(params (string Property, object Value)[] set)
        {
            // GetUninitializedObject runs no constructor, so every property not listed keeps its
            // default; DeclaredOnly means only the properties the section type declares itself can
            // be set, never inherited ones.
            var section = (T)FormatterServices.GetUninitializedObject(typeof(T));
            foreach (var (property, value) in set)
                typeof(T).GetProperty(property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly).SetValue(section, value);
            return section;
        }

        // ARRAY[0..2] OF INT := [3(7)]: one initializer entry of arity 3 sets all three elements.
        [Fact]
        public void ArrayInitializerWithArity_SetsEveryElementItCovers()
        {
            var arraySection = Section<ArraySection>(("Count", 3), ("Type", PrimitiveTypeSection.Sint16));
            // The three sint16 elements start at 0, 2 and 4, two bytes apart, and each holds 0
            // before the merge.
            var elements = Enumerable.Range(0, 3).Select(i => Value.Create(null, PrimitiveTypeSection.Sint16, (object)(short)0, i * 2)).ToArray();
            var initializer = new ArrayInitialvalue(new List<ArrayInitialvalue.Initializator> {
                new ArrayInitialvalue.Initializator { Arity = 3, Value = new SimpleInitialvalue { NumericValue = 7 } } });

            var merged = InitValHelpers.MergeValues(Value.Create(elements, arraySection, null, 0), initializer);

            Assert.Equal(new object[] { (short)7, (short)7, (short)7 }, merged.SubData.Select(v => v.Data));
        }

        // An enum variable holding its initial value (by name) is recognised as such.
        [Fact]
        public void EnumValueEqualToItsInitialName_IsTheInitialValue()
        {
            // ValueName has only a non-public constructor, and it is called here with the name Run
            // and the value 2.
            var run = (EnumSection.ValueName)typeof(EnumSection.ValueName).GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic)[0].Invoke(new object[] { "Run", 2 });
            var mode = Section<EnumSection>(("ValueNames", new List<EnumSection.ValueName> { run }.AsReadOnly()));
            var initial = new SimpleInitialvalue { EnumValue = CasePreservingIdentifier.Create("Run") };

            // The value 2 is Run's value, so it counts as the initial value; 1 is not, so it does
            // not.
            Assert.True(InitValHelpers.CheckValueIsInitialValue(null, Value.Create(null, mode, (object)2, 0), initial));
            Assert.False(InitValHelpers.CheckValueIsInitialValue(null, Value.Create(null, mode, (object)1, 0), initial));
        }
    }
}
