/*
 * Supplies the StringTemplate group that turns FBD models into structured text. The group is built
 * once from a resource and gets a renderer that formats field definitions and deferred references.
 * Callers take a fresh "transform" template through TransformationTemplate and fill in its
 * attributes. An inline template text and a matching group builder sit alongside it.
 */
extern alias ST4;
using ST4::Antlr4.StringTemplate;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using System;
using System.Globalization;

namespace RALROVO.SharkPLC.IDE.Definitions.StringTemplates
{
    public static class FbdTemplates
    {
        /// <summary>
        /// Registered for object, so it formats attributes of every type. The format string picks
        /// the short "local" form or the full form; the inline templates use "local" in name and
        /// "full" in fullname.
        /// </summary>
        internal class DefaultAttributeRenderer : IAttributeRenderer
        {
            public string ToString(object obj, string formatString, CultureInfo culture)
            {
                // In the local form a deferred reference becomes its display name wrapped in
                // dollar signs, so "x" renders as "$x$". Any other format uses the escaped full
                // name instead. Formattable values get the format string passed through, other
                // objects use ToString, and null renders as "unknown".
                if (formatString == "local")
                {
                    if (obj is FbdModel.FieldDefinition fieldDefinition)
                        return fieldDefinition.FullNameEscaped;
                    else if (obj is DeferredReference deferredReference)
                        return $"${deferredReference.GetDisplayName()}$";
                    else if (obj is IFormattable formattable)
                        return formattable.ToString(formatString, culture);
                    else if (obj != null)
                        return obj.ToString();
                    else
                        return "unknown";
                }
                else
                {
                    if (obj is FbdModel.FieldDefinition fieldDefinition)
                        return fieldDefinition.FullNameEscaped;
                    else if (obj is DeferredReference deferredReference)
                        return deferredReference.GetFullNameEscaped();
                    else if (obj is IFormattable formattable)
                        return formattable.ToString(formatString, culture);
                    else if (obj != null)
                        return obj.ToString();
                    else
                        return "unknown";
                }
            }
        }

        /// <summary>
        /// The true flag makes the Lazy thread-safe, so only one thread builds the group and every
        /// caller shares it.
        /// </summary>
        private static readonly Lazy<TemplateGroup> m_Transformation = new Lazy<TemplateGroup>(() =>
        {
            TemplateGroup group = new TemplateGroupString(Resources.StringTemplates.Resources.TransformationTemplates);
            group.RegisterRenderer(typeof(object), new DefaultAttributeRenderer());
            return group;
        }, true);

        public static Template TransformationTemplate
        {
            get
            {
                // Locking on the shared group means only one thread at a time asks it for an
                // instance. Each call returns a new template, so attributes added by one caller do
                // not reach another.
                lock (m_Transformation.Value)
                    return m_Transformation.Value.GetInstanceOf("transform");
            }
        }


		private static string DebugTemplate() 
		{
			return @"
group mygroup;

transform(isfun, poukind, namespace, name, declarations, statements, rettype) ::= <<
<if(namespace)><namespace: {namespace|namespace <namespace>}; separator={ }><endif>
<if(isfun)><poukind> <name>: <rettype><else><poukind> <name><endif>
<declarations:
{it|
<if(it.istemp)>
var
	<it.declarations:{it|<if(it.node)>$tmp_<it.node.Name>_<it.fieldref.Name>$<else><name(it.fieldref)><endif> : <it.type><init(it)>;}; separator={<\n>}>
end_var
<else>
var<if(it.isin)>_input<elseif(it.isout)>_output<endif> <if(it.isretain)>retain<endif>
	<it.declarations:declare(); separator={<\n>}>
end_var
<endif>}>
	<statements:statement(); separator={<\n>}>
end_<poukind>
<if(namespace)><namespace: {it|end_namespace}; separator={ }><endif>
>>

init(init) ::= <<
<if(init.initfb)> := (<init.initfb: {it|<name(it.var)> := <it.value>}; separator={, }><if(init.init)>, <init.init><endif>)<elseif(init.init)> := <init.init><endif>
>>

declare(input) ::= <<
<name(input.fieldref)> : <fullname(input.type)><init(input)>;
>>

statement(input) ::= <<
<if(input.isretvalinstance)><retvalassign(input)><elseif(input.iscall)><statementcall(input)><else><statementassign(input)><endif>
>>

statementcall(input) ::= <<
<if(input.retval.Value)><fullname(input.retval.Value)> := <call()><args()>;<else><call()><args()>;<endif><if(input.lastvals)><input.lastvals:{it|
IF <fullname(it.attinst)> <\u003C><\u003E> <argument(arg=it)> THEN
	<fullname(it.attinst)> := <argument(arg=it)>;
	<it.assignments:{it|<statementassign(it)>}; separator={<\n>}>
END_IF;}; separator={<\n>}>
<endif>
>>

statementassign(input) ::= <<
<input.args:{it|<fullname(input.instance)><field(it.port)><indexer(it.index)> := <argument(arg=it)>}; separator={<\n>}><if(input.lastvals)><input.lastvals:{it|
IF <fullname(it.attinst)> <\u003C><\u003E> <argument(arg=it)> THEN
	<fullname(it.attinst)> := <argument(arg=it)>;
	<it.assignments:{it|<statementassign(it)>}; separator={<\n>}>
END_IF;}; separator={<\n>}>
<endif>
>>

retvalassign(input) ::= <<
<input.args:{it|<input.instance.Name> := <argument(arg=it)>}; separator={<\n>}>
>>

call() ::= <<
<if(!input.ismethodcall)><fullname(input.instance)><else><fullname(input.instance)>.<fullname(input.node.Call)><endif>
>>

inputargs() ::= <<
<input.args:{it|<port(it.port)> := <argument(arg=it)>}; separator={, }>
>>

outputargs() ::= <<
<if(input.temps)><input.temps:{it| <port(it.p)> =<\u003E> <fullname(it.temp)>}; separator={, }><endif>
>>

args() ::= <<
<if(input.temps && input.args)>(<inputargs()>, <outputargs()>)<else>(<inputargs()><outputargs()>)<endif>
>>

argument(arg) ::= <<
<if(arg.isnegated)>not <endif><if(arg.arginst)><fullname(arg.arginst)><field(arg.argport)><indexer(arg.argindex)><else><arg.argconst><endif>
>>

indexer(index) ::= <<
<if(index)>[<index>]<endif>
>>

port(port) ::= <<
<if(port)><name(port.Variable)><endif>
>>

field(port) ::= <<
<if(port)>.<name(port.Variable)><endif>
>>

fullname(obj) ::= <<
<if(obj)><obj; format=""full""><endif>
>>

name(obj) ::= <<
<if(obj)><obj; format=""local""><endif>
>>
";
		}

		/// <summary>
		/// Builds a group from the inline text instead of the resource, and registers no renderer.
		/// </summary>
		private static TemplateGroup DebugGroup() 
		{
			return new TemplateGroupString("abc", DebugTemplate());
		}

	}
}
