/*
 * Formats library elements and initial values into text for composite format strings, acting as
 * both the IFormatProvider and the ICustomFormatter it hands out. Library elements are rendered
 * through one of four StringTemplate groups, each loaded lazily from resources and picked by the
 * format specifier. Simple initial values become literal text chosen by their type. Requests for
 * other format types go to the culture captured at class initialisation. Templates are taken from
 * a group under a lock on that group, and the plain template is also cached per thread behind a
 * weak reference.
 */
extern alias ST4;
using System;
using RALROVO.SharkPLC.Compiler.Resources;
using ST4::Antlr4.StringTemplate;
using System.Globalization;
using System.Threading;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
    /// <summary>
    /// Passing an instance to string.Format routes each argument through Format via GetFormat.
    /// </summary>
    internal class StringTemplateFormatter : ICustomFormatter, IFormatProvider
    {
        /// <summary>
        /// Culture of the thread that first triggers static initialisation; it answers every format
        /// type other than ICustomFormatter.
        /// </summary>
        private static readonly IFormatProvider m_DefaultProvider;
        /// <summary>
        /// Each group is parsed on first use only, and the true flag makes creation thread-safe, so
        /// concurrent callers share one group.
        /// </summary>
        private static readonly Lazy<TemplateGroup> m_Structural;
        private static readonly Lazy<TemplateGroup> m_PlainGroup;
        private static readonly Lazy<TemplateGroup> m_FullPlain;
        private static readonly Lazy<TemplateGroup> m_Canonical;

        /// <summary>
        /// Per-thread slot holding a weak reference to a reusable plain template, so threads never
        /// share bound attributes and the garbage collector may drop the cached instance.
        /// </summary>
        private static readonly ThreadLocal<WeakReference> m_PlainTemplate;

        public object GetFormat(System.Type formatType)
        {
            if (formatType == typeof(ICustomFormatter))
                return this;
           
            return m_DefaultProvider.GetFormat(formatType);
        }
        
        /// <summary>
        /// Dispatches on the runtime type of arg: library elements by format specifier, simple
        /// initial values by their populated field, other initial values structurally, and anything
        /// else via ToString.
        /// </summary>
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if(arg is LibraryElement)
            {
                // A null specifier, as passed for a bare {0} placeholder, is treated as "G"; any
                // unrecognised specifier yields an empty string.
                format = format ?? "G";
                Template template;
                switch(format)
                {
                    default:
                        return string.Empty;
                    case "G":
                    case "s":
                        // This is a fresh instance on each call, so no earlier element needs
                        // removing.
                        template = StructuralTemplate;
                        template.Add("element", arg);
                        return template.Render();
                    case "p":
                        template = PlainTemplate;
                        // The plain template is reused per thread and still holds the previous
                        // element. Remove clears it, because Add on an attribute that is already
                        // set would append and make the attribute multi-valued.
                        template.Remove("element");
                        template.Add("element", arg);
                        return template.Render();
                    case "fp":
                    case "cd":
                        template = FullPlainTemplate;
                        template.Remove("element");
                        template.Add("element", arg);
                        return template.Render();
                    case "fc":
                        template = CanonicalTemplate;
                        template.Remove("element");
                        template.Add("element", arg);
                        return template.Render();
                    // Both hash specifiers render the canonical form and append the element's
                    // structural hash string directly after it, with no separator.
                    case "fp_hash":
                    case "fc_hash":
                        template = CanonicalTemplate;
                        template.Remove("element");
                        template.Add("element", arg);
                        return template.Render() + TypeStructuralEqualityComparer.GetHash((LibraryElement)arg).HashStringValue;
                }
            }
            else if(arg is SimpleInitialvalue svalue)
            {
                // Fields are tested in the order numeric, real, string, enum; the first non-null
                // one decides the output, and if none is set the result is an empty string.
                if (svalue.NumericValue != null)
                {
                    // Date and time types store their value as a number, which is cast to long and
                    // turned into literal text by the matching TimeFormatHelpers method.
                    if (svalue.Type == ElementaryType.Date)
                    {
                        return TimeFormatHelpers.DateToStString((long)svalue.NumericValue);
                    }
                    if (svalue.Type == ElementaryType.Dt)
                    {
                        return TimeFormatHelpers.DateAndTimeToStString((long)svalue.NumericValue);
                    }
                    if (svalue.Type == ElementaryType.Time)
                    {
                        return TimeFormatHelpers.TimeToStString((long)svalue.NumericValue);
                    }
                    if (svalue.Type == ElementaryType.Tod)
                    {
                        return TimeFormatHelpers.TimeOfDayToStString((long)svalue.NumericValue);
                    }
                    if (svalue.Type == ElementaryType.Ldate)
                    {
                        return TimeFormatHelpers.LDateToStString((long)svalue.NumericValue);
                    }
                    if (svalue.Type == ElementaryType.Ldt)
                    {
                        return TimeFormatHelpers.LDateAndTimeToStString((long) svalue.NumericValue);
                    }
                    if (svalue.Type == ElementaryType.Ltime)
                    {
                        return TimeFormatHelpers.LTimeToStString((long) svalue.NumericValue);
                    }
                    if (svalue.Type == ElementaryType.Ltod)
                    {
                        return TimeFormatHelpers.LTimeOfDayToStString((long) svalue.NumericValue);
                    }
                    if (svalue.Type == ElementaryType.Bool)
                    {
                        // Any non-zero value counts as true; bool.ToString yields "True" or
                        // "False".
                        if (svalue.NumericValue != 0)
                        {
                            return true.ToString(CultureInfo.InvariantCulture);
                        }
                        return false.ToString(CultureInfo.InvariantCulture);
                    }
                    // Invariant culture keeps the text independent of the current thread culture.
                    return svalue.NumericValue.Value.ToString(CultureInfo.InvariantCulture);
                }
                if (svalue.RealValue != null)
                {
                    // Invariant culture gives a dot decimal separator, so 2.5 stays "2.5" even
                    // under a culture that would write "2,5".
                    return svalue.RealValue.Value.ToString(CultureInfo.InvariantCulture);
                }
                if (svalue.StringValue != null)
                {
                    // Wraps the value in double quotes and prefixes each embedded quote with $, so
                    // a"b becomes "a$"b".
                    return string.Format("\"{0}\"", svalue.StringValue.Replace("\"", "$\""));
                }
                if (svalue.EnumValue != null)
                {
                    return svalue.EnumValue.OptEscapedValue;
                }
                return string.Empty;
            }
            else if(arg is InitialValue)
            {
                // Any other InitialValue goes through a fresh structural template.
                var template = StructuralTemplate;
                template.Add("element", arg);
                return template.Render();
            }
            return arg.ToString();
        }

        /// <summary>
        /// Only the lazy wrappers are created here; resources are parsed when a template property
        /// is first read.
        /// </summary>
        static StringTemplateFormatter()
        {
            m_DefaultProvider = Thread.CurrentThread.CurrentCulture;
            m_Structural = new Lazy<TemplateGroup>(() => new TemplateGroupString(Resource1.LibFormatTemplate_struct), true);
            m_PlainGroup = new Lazy<TemplateGroup>(() => new TemplateGroupString(Resource1.LibFormatTemplate_plain), true);
            m_FullPlain = new Lazy<TemplateGroup>(() => new TemplateGroupString(Resource1.LibFormatTemplate_fullplain), true);
            m_Canonical = new Lazy<TemplateGroup>(() => new TemplateGroupString(Resource1.LibFormatTemplate_canon), true);
            // Each thread starts with an empty weak reference, so its first PlainTemplate read
            // builds an instance.
            m_PlainTemplate = new ThreadLocal<WeakReference>(() => new WeakReference(null));
            
        }

        internal StringTemplateFormatter() { }

        /// <summary>
        /// Returns a new transform instance on each call; the lock on the group serialises
        /// GetInstanceOf across threads.
        /// </summary>
        public static Template StructuralTemplate 
        {
            get {
                lock(m_Structural.Value)
                {
                    return m_Structural.Value.GetInstanceOf("transform");
                }
            }
        }

        /// <summary>
        /// Uses the same pattern as StructuralTemplate, with the canonical group.
        /// </summary>
        public static Template CanonicalTemplate
        {
            get
            {
                lock (m_Canonical.Value)
                {
                    return m_Canonical.Value.GetInstanceOf("transform");
                }
            }
        }

        /// <summary>
        /// Uses the same pattern as StructuralTemplate, with the full plain group.
        /// </summary>
        public static Template FullPlainTemplate
        {
            get
            {
                lock (m_FullPlain.Value)
                {
                    return m_FullPlain.Value.GetInstanceOf("transform");
                }
            }
        }

        /// <summary>
        /// Returns this thread's cached instance while it is still alive; otherwise builds one
        /// under the group lock and stores it. Callers must Remove the element attribute before
        /// calling Add, since the instance keeps earlier bindings.
        /// </summary>
        public static Template PlainTemplate
        {
            get
            {
                Template template = (Template)m_PlainTemplate.Value.Target;
                if(template == null)
                {
                    TemplateGroup group = m_PlainGroup.Value;
                    lock(group)
                    {
                        m_PlainTemplate.Value.Target = template = group.GetInstanceOf("transform");
                    }
                }
                return template;
            }
        }


        /// <summary>
        /// Inline group text that dispatches on element.ClrName to a top_element_ template for each
        /// type, rendering unnamed types inline through typeref and the ref_element_ templates.
        /// </summary>
        private static string DebugTemplate()
        {
            return @"
group mygroup;

transform(element) ::= <<
<({top_element_<element.ClrName>})()>
>>

top_element_Namespace() ::= ""namespace <element.Name>""

top_element_ElementaryType() ::= ""<element.Name>""

top_element_PointerType() ::= <<
<if(element.Unnamed)>PTR to <typeref(element.TargetType)><else><top_element_FullName()><endif>
>>

top_element_ReferenceType() ::= <<
<if(element.Unnamed)>REF to <typeref(element.TargetType)><else><top_element_FullName()><endif>
>>

top_element_ArrayType() ::= <<
<if(element.Unnamed)>array [<element.Dimensions: top_element_Dimension();separator="", "">] of <typeref(element.ElementType)><else><element.Name><endif>
>>

top_element_StringType() ::= <<
<if(element.Unnamed)>string[<element.Length>]<else><top_element_FullName()><endif>
>>

top_element_FullName() ::= <<
<element.FullNameSeq;separator=""."">
>>

top_element_EnumeratedType() ::= <<
<top_element_FullName()>
>>

top_element_DerivedType() ::= <<
<if(element.Unnamed)><typeref(element.BaseType)><else><top_element_FullName()><endif>
>>

top_element_StructureType() ::= <<
<top_element_FullName()>
>>

top_element_Dimension(dimension) ::= <<
<dimension.LowIndex> .. <dimension.HighIndex>
>>

top_element_SubrangeType() ::= <<
<if(element.Unnamed)><typeref(element.IntegralType)>(<element.LowBound>..<element.HighBound>)<else><top_element_FullName()><endif>
>>

top_element_Method() ::= <<
<top_element_FullName()>
>>

top_element_Function() ::= <<
<top_element_FullName()>
>>

top_element_Program() ::= <<
<top_element_FullName()>
>>

top_element_Variable() ::= <<
<top_element_FullName()>
>>

top_element_FunctionBlockType() ::= <<
<top_element_FullName()>
>>

top_element_InterfaceType() ::= <<
<top_element_FullName()>
>>

typeref(element) ::= <<
<if(element.Unnamed)><({ref_element_<element.ClrName>})()><else><top_element_FullName()><endif>
>>

ref_element_ArrayType() ::= <<
array [<element.Dimensions: top_element_Dimension();separator="", "">] of <typeref(element.ElementType)>
>>

ref_element_SubrangeType() ::= <<
<typeref(element.IntegralType)>(<element.LowBound>..<element.HighBound>)
>>

ref_element_PointerType() ::= ""PTR to <typeref(element.TargetType)>""

ref_element_ReferenceType() ::= ""REF to <typeref(element.TargetType)>""

ref_element_StringType() ::= ""string[<element.Length>]""

ref_element_EnumeratedType() ::= <<
(<element.Values>;separator="", "")
>>

ref_element_DerivedType() ::= ""<typeref(element.BaseType)>""

ref_element_InterfaceType() ::= ""<top_element_FullName()>""

ref_element_FunctionBlockType() ::= ""<top_element_FullName()>""

ref_element_ElementaryType() ::= ""<element.Name>""
";
        }
        /// <summary>
        /// Parses the inline text into a group under the given source name.
        /// </summary>
        private static TemplateGroup DebugGroup()
        {
            return new TemplateGroupString("abc", DebugTemplate());
        }
    }
}
