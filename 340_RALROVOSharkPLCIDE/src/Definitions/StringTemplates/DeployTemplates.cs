/*
 * Gives access to two StringTemplate groups loaded from embedded resource strings: one holds the
 * transform template and the other holds the InfoStats template. Each group is parsed once, on
 * first use, through Lazy. Every property read hands out a new template instance by name, so
 * callers can add attributes to it without affecting other callers.
 */
using Antlr4.StringTemplate;
using RALROVO.SharkPLC.IDE.Resources;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.StringTemplates
{
    public static class DeployTemplates
    {
        /// <summary>
        /// Lazy with default settings runs the factory only once even if several threads ask at the
        /// same moment, so each resource text is parsed a single time.
        /// </summary>
        static readonly Lazy<TemplateGroup> m_Transformation =
            new Lazy<TemplateGroup>(() => new TemplateGroupString(Resources.Resources.TransformationTemplates));
        static readonly Lazy<TemplateGroup> m_Trace =
            new Lazy<TemplateGroup>(() => new TemplateGroupString(Resources.Resources.TraceTemplates));
        public static Template TransformationTemplate
        {
            get
            {
                // The group object itself serves as the lock, so two threads never call
                // GetInstanceOf on the same group at once; StringTemplate returns null if the
                // group has no template with that name.
                lock (m_Transformation.Value)
                {
                    return m_Transformation.Value.GetInstanceOf("transform");
                }
            }
        }

        public static Template StatsTemplate
        {
            get
            {
                // Same pattern for the trace group; a lock on one group does not block the other.
                lock(m_Trace.Value)
                {
                    return m_Trace.Value.GetInstanceOf("InfoStats");
                }
            }
        }

        private static string DebugTemplate()
        {
            return @"
group mygroup;

transform(functions, namespace, name, typedecls, decls, forwarditems, backwarditems, inits, funs) ::= <<
namespace $<namespace>$
<typedecls:{it|type $<it.NameIdentifier.Value>$: array [<it.Dimensions:{dim|<dim.LowIndex> .. <dim.HighIndex>}; separator={, }>] of <it.ElementType.NameIdentifier.Value> end_type}; separator={<\n>}>
<if(decls)>
var_global
	<decls:{it|<it.names; separator={, }> : <it.type> <formatinit(init=it.init)>;}; separator={<\n>}>
end_var
<endif>
<functions; separator={<\n>}>
program f_<name>
	<forwarditems:{it|<iotransform(pname={Forward}, fname=it.tinstanceName, tmp=it.tmp, input=it.hwvar, output=it.swvar, arguments=it.arguments)>}>
end_program
program r_<name>
	<backwarditems:{it|<iotransform(pname={Reverse}, fname=it.tinstanceName, tmp=it.tmp, input=it.revswvar, output=it.revhwvar, arguments=it.arguments)>}>
end_program
program init_<name>
	<inits:{it|<if(it.ltype.HasInit)><it.name>.$init$();<endif>}; separator={<\n>}>
end_program
program finish_<name>
	<inits:{it|<if(it.ltype.HasFinish)><it.name>.$finish$();<endif>}; separator={<\n>}>
end_program
end_namespace
>>

formatargs(input, arguments) ::= <<
<if(arguments)>in := <input>, <arguments:{it|<it.pname> := <it.argval>}; separator={, }><else>in := <input><endif>
>>

formatinit(init) ::= <<
<if(init)>:= (<init:{it|<it.Name> := <it.Value>}; separator={, }>)<else><endif>
>>

conversion(conv, value) ::= <<
<if(conv)><conv>(<value>)<else><value><endif>
>>

convert(conv1, conv2, value) ::= <<
<if(conv1)><conv1>(<conversion(conv=conv2, value=value)>)<else><conversion(conv=conv2, value=value)><endif>
>>

iotransform(pname, fname, tmp, input, output, arguments) ::= <<
<if(fname)>
	<input:		{it|<tmp> := <fname>.<pname>(<formatargs(input=conversion(conv=it.Item2, value=it.Item1), arguments=arguments)>);<\n>}>
	<output:	{it|<it.Item1> := <conversion(conv=it.Item2, value=tmp)>;<\n>}>
<else>
	<output: 
		{output|<input: {input|<output.Item1> := <convert(conv1=output.Item2, conv2=input.Item2, value=input.Item1)>;<\n> }>}>
<endif>
>>
";
        }

        private static TemplateGroup DebugGroup()
        {
            return new TemplateGroupString(DebugTemplate());
        }
    }
}
