/*
 * Turns compiler library elements into plain text outlines: functions, prototypes, types,
 * variables, programs, function blocks, interfaces, namespaces and methods. The text is chosen by
 * each object's runtime type. The constructor fills a table from type to delegate once. Format
 * then looks up the argument's exact type, or else each base type in turn, and calls the stored
 * delegate. Container delegates call Format again for their parts, so a namespace or function
 * block recurses through its children. Because the class is both IFormatProvider and
 * ICustomFormatter, one instance can be handed to string.Format, which then routes every argument
 * here.
 */
using System.Linq;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
	/// <summary>
	/// A custom formatter that formats library elements according to the node types of their parts
	/// </summary>
	internal class TypeStructuralFormatter : System.ICustomFormatter, System.IFormatProvider
	{
		/// <summary>
		/// Captured once, when the class is first initialized, from the culture of the thread doing
		/// so; later culture changes do not affect it. GetFormat hands every non-custom request to
		/// it.
		/// </summary>
		private static readonly System.IFormatProvider m_DefaultProvider = System.Threading.Thread.CurrentThread.CurrentCulture;

		private static string m_NL = System.Environment.NewLine;

		/// <summary>
		/// Maps a registered type to a delegate taking format, argument and provider. It is filled
		/// only by AddFormatter during construction and only read afterwards by Format.
		/// </summary>
		private System.Collections.Generic.Dictionary<System.Type, System.Func<string, object, System.IFormatProvider, string>> m_Formatters = new System.Collections.Generic.Dictionary<System.Type, System.Func<string, object, System.IFormatProvider, string>>();

		/// <summary>
		/// Registration order does not affect lookup, because Format walks from the argument's
		/// runtime type toward object, so the most derived registered type wins. The object entry
		/// ends that walk for any type without a closer entry. The format and provider values are
		/// forwarded to nested calls but not otherwise read by these delegates.
		/// </summary>
		internal TypeStructuralFormatter()
		{
			AddFormatter<object>((format, x, formatProvider) =>
			{
				return "TODO";
			});

	        // Writes a header with the short name and the prototype's return type name, then each
	        // variable through Format. Each variable's text already ends in a newline and
	        // AppendLine adds another, so a blank line follows each variable.
	        AddFormatter<STLib.Function>((format, x, formatProvider) =>
	        {
		        string nl = System.Environment.NewLine;
		        System.Text.StringBuilder buildy = new System.Text.StringBuilder();
		        buildy.AppendFormat("function {0}: {1}", x.NameIdentifier.Value, x.Prototype.ReturnType.NameIdentifier.Value).AppendLine();
				foreach (STLib.Variable var in x.Variables)
				{
					buildy.AppendLine(Format(format, var, formatProvider));
				}
				buildy.AppendLine("end_function");
				return buildy.ToString();
	        });
            // A prototype without a return value gets a bare header; with one, return type INT
            // gives "prototype : returns INT".
            AddFormatter<STLib.FunctionPrototype>((format, x, formatProvider) =>
            {
	            string nl = System.Environment.NewLine;
	            System.Text.StringBuilder buildy = new System.Text.StringBuilder();
	            if (x.HasReturnValue)
	            {
		            buildy.AppendFormat("prototype : returns {0}", x.ReturnType.NameIdentifier.Value).AppendLine();
	            }
	            else
	            {
		            buildy.AppendLine("prototype");
	            }
	            foreach (STLib.Variable var in x.Variables)
	            {
		            buildy.AppendLine(Format(format, var, formatProvider));
	            }
	            buildy.AppendLine("end_prototype");
				return buildy.ToString();
            });
            // Each value is followed by " ,", so values A and B give "type Color: enum(A ,B ,)".
            // An initial value, when set, is formatted on the following line.
            AddFormatter<STLib.EnumeratedType>((format, x, formatProvider) =>
            {
	            string nl = System.Environment.NewLine;
	            System.Text.StringBuilder buildy = new System.Text.StringBuilder();
	            buildy.AppendFormat("type {0}: enum(", x.NameIdentifier.Value);
	            foreach (CasePreservingIdentifier value in x.Values)
	            {
		            buildy.AppendFormat("{0} ,", value);
	            }
	            buildy.AppendLine(")");
	            if (x.InitialValue != null)
	            {
		            buildy.AppendLine(Format(format, x.InitialValue, formatProvider));
            }
	            return buildy.ToString();
            });
            // Writes the name, the integral base type and both bounds, for example "type Small:
            // INT(0 .. 10)".
            AddFormatter<STLib.SubrangeType>((format, x, formatProvider) =>
            {
	            string nl = System.Environment.NewLine;
	            System.Text.StringBuilder buildy = new System.Text.StringBuilder();
	            buildy.AppendFormat("type {0}: {1}({2} .. {3})",
		            x.NameIdentifier.Value, x.IntegralType.NameIdentifier.Value, x.LowBound, x.HighBound);
	            if (x.InitialValue != null)
	            {
		            buildy.AppendLine(Format(format, x.InitialValue, formatProvider));
	            }
	            return buildy.ToString();
            });
            // The length goes in brackets, so a length of 80 gives "type Name: string[80]".
            AddFormatter<STLib.StringType>((format, x, formatProvider) =>
            {
	            string nl = System.Environment.NewLine;
	            System.Text.StringBuilder buildy = new System.Text.StringBuilder();
	            buildy.AppendFormat("type {0}: string[{1}]",
		            x.NameIdentifier.Value, x.Length).AppendLine();
	            if (x.InitialValue != null)
	            {
		            buildy.AppendLine(Format(format, x.InitialValue, formatProvider));
	            }
	            return buildy.ToString();
            });
            // Each field becomes one line of "name: type," using the field type's short name, and
            // a lone ")" closes the list.
            AddFormatter<STLib.StructureType>((format, x, formatProvider) =>
            {
	            string nl = System.Environment.NewLine;
	            System.Text.StringBuilder buildy = new System.Text.StringBuilder();
	            buildy.AppendFormat("type {0}: struct(", x.NameIdentifier.Value).AppendLine();
				foreach (STLib.StructureField field in x.Fields)
				{
					buildy.AppendFormat("{0}: {1},", field.NameIdentifier.Value, field.Type.NameIdentifier.Value).AppendLine();
				}
				buildy.AppendLine(")");
				if (x.InitialValue != null)
	            {
		            buildy.AppendLine(Format(format, x.InitialValue, formatProvider));
	            }
	            return buildy.ToString();
            });
            // The base type uses its full, optionally escaped name, while the declared name uses
            // the short name.
            AddFormatter<STLib.DerivedType>((format, x, formatProvider) =>
            {
	            string nl = System.Environment.NewLine;
	            System.Text.StringBuilder buildy = new System.Text.StringBuilder();
	            buildy.AppendFormat("type {0}: {1}", x.NameIdentifier.Value, x.BaseType.FullNameIdentifier.OptEscapedValue).AppendLine();
	            if (x.InitialValue != null)
	            {
		            buildy.AppendLine(Format(format, x.InitialValue, formatProvider));
	            }
	            return buildy.ToString();
            });
            AddFormatter<STLib.ElementaryType>((format, x, formatProvider) =>
            {
	            string nl = System.Environment.NewLine;
	            System.Text.StringBuilder buildy = new System.Text.StringBuilder();
	            buildy.AppendFormat("type {0}", x.NameIdentifier.Value).AppendLine();
	            return buildy.ToString();
            });
            // The lower bound is always the text 0 and the upper bound is x.OverallElementCount,
            // so a count of 8 gives "array[0 .. 8] of" followed by the element type's full name.
            AddFormatter<STLib.ArrayType>((format, x, formatProvider) =>
            {
				string nl = System.Environment.NewLine;
				System.Text.StringBuilder buildy = new System.Text.StringBuilder();
				buildy.AppendFormat("type {0}: array[{1} .. {2}] of {3}", x.NameIdentifier.Value, "0", x.OverallElementCount.ToString(), x.ElementType.FullNameIdentifier.OptEscapedValue).AppendLine();
	            if (x.InitialValue != null)
	            {
		            buildy.AppendLine(Format(format, x.InitialValue, formatProvider));
	            }
				return buildy.ToString();
            });
	        // Pointer and reference entries differ only in the keyword, PTR or REF, placed before
	        // the target type's full name.
	        AddFormatter<STLib.PointerType>((format, x, formatProvider) =>
	        {
		        string nl = System.Environment.NewLine;
		        System.Text.StringBuilder buildy = new System.Text.StringBuilder();
		        buildy.AppendFormat("type {0}: PTR to {1}", x.NameIdentifier.Value, x.TargetType.FullNameIdentifier.OptEscapedValue).AppendLine();
		        if (x.InitialValue != null)
		        {
			        buildy.AppendLine(Format(format, x.InitialValue, formatProvider));
		        }
		        return buildy.ToString();
	        });
	        AddFormatter<STLib.ReferenceType>((format, x, formatProvider) =>
	        {
		        string nl = System.Environment.NewLine;
		        System.Text.StringBuilder buildy = new System.Text.StringBuilder();
		        buildy.AppendFormat("type {0}: REF to {1}", x.NameIdentifier.Value, x.TargetType.FullNameIdentifier.OptEscapedValue).AppendLine();
		        if (x.InitialValue != null)
		        {
			        buildy.AppendLine(Format(format, x.InitialValue, formatProvider));
		        }
		        return buildy.ToString();
	        });
	        // x.Type is written through its own ToString, not through Format.
	        AddFormatter<STLib.GenericType>((format, x, formatProvider) =>
	        {
		        string nl = System.Environment.NewLine;
		        System.Text.StringBuilder buildy = new System.Text.StringBuilder();
		        buildy.AppendFormat("type {0}", x.Type).AppendLine();
		        return buildy.ToString();
	        });
	        AddFormatter<STLib.UnresolvedType>((format, x, formatProvider) =>
	        {
		        string nl = System.Environment.NewLine;
		        System.Text.StringBuilder buildy = new System.Text.StringBuilder();
		        buildy.AppendFormat("unresolved {0}", x.Target).AppendLine();
		        return buildy.ToString();
	        });
	        // Placeholder {4} comes second, so the type precedes the rest: variable i of type INT
	        // prints as "var i: INT", then its kind, access modifiers and modifiers separated by
	        // commas.
	        AddFormatter<STLib.Variable>((format, x, formatProvider) =>
            {
				string nl = System.Environment.NewLine;
				System.Text.StringBuilder buildy = new System.Text.StringBuilder();
				buildy.AppendFormat("var {0}: {4} {1}, {2}, {3}", x.NameIdentifier.Value, x.VarKind, x.VarAccessModifiers, x.VarModifiers, x.Type.FullNameIdentifier.OptEscapedValue).AppendLine();
	            if (x.InitialValue != null)
	            {
		            buildy.AppendLine(Format(format, x.InitialValue, formatProvider));
	            }
	            return buildy.ToString();
            });
            // string.Join calls each variable's own ToString instead of Format, and the trailing
            // AppendLine leaves a blank line after the list.
            AddFormatter<STLib.Program>((format, x, formatProvider) =>
            {
				string nl = System.Environment.NewLine;
				System.Text.StringBuilder buildy = new System.Text.StringBuilder();
				buildy.AppendFormat("program {0}", x.NameIdentifier.Value).AppendLine().AppendLine(string.Join(", ", x.Variables)).AppendLine();
				return buildy.ToString();
            });
            // Methods are written before variables, each through Format. The extends and
            // implements parts appear only when there is a super block or at least one implemented
            // interface, and both use full, optionally escaped names.
            AddFormatter<STLib.FunctionBlockType>((format, x, formatProvider) =>
            {
	            string nl = System.Environment.NewLine;
	            System.Text.StringBuilder buildy = new System.Text.StringBuilder();
	            buildy.AppendFormat("function_block {0} ", x.NameIdentifier.Value);
	            if (x.SuperBlock != null)
	            {
		            buildy.AppendFormat("extends {0}", x.SuperBlock.FullNameIdentifier.OptEscapedValue);
	            }
	            if (x.Implements.Count > 0)
	            {
		            buildy.AppendFormat("implements {0}", string.Join(", ", x.Implements.Select(y => y.FullNameIdentifier.OptEscapedValue)));
	            }
	            buildy.AppendLine();
	            foreach (STLib.Method method in x.LocalMethods)
	            {
		            buildy.AppendLine(Format(format, method, formatProvider));
	            }
				foreach (STLib.Variable var in x.Variables)
				{
					buildy.AppendLine(Format(format, var, formatProvider));
				}
	            buildy.AppendLine("end_function_block");
	            return buildy.ToString();
            });
            // Only methods are listed. The extends part appears only when at least one base
            // interface exists.
            AddFormatter<STLib.InterfaceType>((format, x, formatProvider) =>
            {
	            string nl = System.Environment.NewLine;
	            System.Text.StringBuilder buildy = new System.Text.StringBuilder();
	            buildy.AppendFormat("interface {0} ", x.NameIdentifier.Value);
	            if (x.Extends.Count > 0)
	            {
		            buildy.AppendFormat("extends {0}", string.Join(", ", x.Extends.Select(y => y.FullNameIdentifier.OptEscapedValue)));
	            }
	            buildy.AppendLine();
	            foreach (STLib.Method method in x.Methods)
	            {
		            buildy.AppendLine(Format(format, method, formatProvider));
	            }
	            buildy.AppendLine("end_function_block");
	            return buildy.ToString();
            });
            // Each child is dispatched by its runtime type, so nested namespaces, blocks and types
            // each reach their own entry, and the output nests as deep as the tree.
            AddFormatter<STLib.Namespace>((format, x, formatProvider) =>
            {
	            string nl = System.Environment.NewLine;
	            System.Text.StringBuilder buildy = new System.Text.StringBuilder();
	            buildy.AppendFormat("namespace {0} ", x.NameIdentifier.Value);
	            
	            buildy.AppendLine();
	            foreach (STLib.LibraryElement child in x.Children)
	            {
		            buildy.AppendLine(Format(format, child, formatProvider));
	            }
	            buildy.AppendLine("end_namespace");
	            return buildy.ToString();
            });
            // The header follows the method's prototype: with a return value, that type's short
            // name follows a colon; otherwise only the method name is written.
            AddFormatter<STLib.Method>((format, x, formatProvider) =>
            {
	            string nl = System.Environment.NewLine;
	            System.Text.StringBuilder buildy = new System.Text.StringBuilder();
	            if (x.Prototype.HasReturnValue)
	            {
		            buildy.AppendFormat("method {0}: {1}", x.NameIdentifier.Value, x.Prototype.ReturnType.NameIdentifier.Value).AppendLine();
	            }
	            else
	            {
		            buildy.AppendFormat("method {0}", x.NameIdentifier.Value).AppendLine();
	            }
	            foreach (STLib.Variable var in x.Variables)
	            {
		            buildy.AppendLine(Format(format, var, formatProvider));
	            }
	            buildy.AppendLine("end_method");
	            return buildy.ToString();
            });
		}

		/// <summary>
		/// Return an implementation of ICustomFormatter or the default IFormatProvider for 'formatType'
		/// </summary>
		/// <param name="formatType">The type for which a custom formatter is requested.</param>
		public object GetFormat(System.Type formatType)
		{
			// Returning this for ICustomFormatter makes string.Format call Format for every
			// argument, passing the text after a placeholder's colon as format. Other requests,
			// such as number formatting, go to the captured culture.
			return formatType == typeof(System.ICustomFormatter) ? (System.ICustomFormatter)this : m_DefaultProvider.GetFormat(formatType);
		}

		/// <summary>
		/// The custom format function
		/// </summary>
		public string Format(string format, object arg, System.IFormatProvider formatProvider)
		{
			System.Func<string, object, System.IFormatProvider, string> formatterFunction;
			// The loop body is empty because the condition itself does the lookup, stepping to
			// BaseType after each miss. Any non-null argument stops at the object entry at the
			// latest. A null arg throws NullReferenceException from GetType.
			for (System.Type argType = arg.GetType();
				!m_Formatters.TryGetValue(argType, out formatterFunction);
				argType = argType.BaseType)
			{
			}
			return formatterFunction(format, arg, formatProvider);
		}

		/// <summary>
		/// Wraps a typed delegate in an object-typed one. The cast to T holds for calls from
		/// Format, because the entry for typeof(T) is only chosen when the argument's type is T or
		/// derives from it.
		/// </summary>
		private void AddFormatter<T>(System.Func<string, T, System.IFormatProvider, string> tt)
		{
			System.Func<string, object, System.IFormatProvider, string> func = (format, arg, formatProvider) =>
			{
				return tt(format, (T)arg, formatProvider);
			};

			// Registering the same T twice throws ArgumentException from Dictionary.Add, so each
			// type has at most one entry.
			m_Formatters.Add(typeof(T), func);
		}

	}
}
