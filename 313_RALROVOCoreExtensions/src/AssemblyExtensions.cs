/*
 * Resolves an assembly's simple name through a delegate that the static constructor builds once,
 * and checks whether a configuration file exists. The delegate is a compiled expression. For
 * runtime assemblies it calls the runtime's internal GetSimpleName, and for others it reads
 * GetName().Name. When that internal method cannot be found, the delegate reads only
 * GetName().Name.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;
using System.IO;

namespace RALROVO.Core.Extensions
{
	public static class AssemblyExtensions
	{
		private static readonly Func<Assembly, string> m_GetSimpleName;

		static AssemblyExtensions()
		{
			// Gets an expression based equivalent of the WindowsStore method:
			//   return ((RuntimeAssembly)assembly).GetSimpleName();
			Type runtimeAssemblyType = Type.GetType("System.Reflection.RuntimeAssembly");
			// Type.GetType returns null instead of throwing when the type is absent, which leaves
			// the delegate null so the fallback below is chosen.
			if (runtimeAssemblyType != null)
			{
				MethodInfo getSimpleName = runtimeAssemblyType.GetMethod("GetSimpleName", BindingFlags.NonPublic | BindingFlags.Instance);
				if (getSimpleName != null)
				{
					ParameterExpression assembly = Expression.Parameter(typeof(Assembly), "assembly");

					// The type test guards the conversion: an assembly of any other type skips it
					// and takes the public GetName().Name branch instead.
					TypeBinaryExpression isRuntimeAssembly = Expression.TypeIs(assembly, runtimeAssemblyType);

					MethodInfo getName = typeof(Assembly).GetMethods(BindingFlags.Public | BindingFlags.Instance).First(m => m.Name == "GetName" && m.GetParameters().Length == 0);
					PropertyInfo assemblyNameName = typeof(AssemblyName).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance);
					MemberExpression nameProperty = Expression.Property(Expression.Call(assembly, getName), assemblyNameName);

					MethodCallExpression simpleName = Expression.Call(Expression.Convert(assembly, runtimeAssemblyType), getSimpleName);

					m_GetSimpleName = Expression.Lambda<Func<Assembly, string>>(Expression.Condition(isRuntimeAssembly, simpleName, nameProperty), assembly).Compile();
				}
			}

			// Fall back to the WindowsStore method if necessary.
			if (m_GetSimpleName == null)
				m_GetSimpleName = assembly => assembly.GetName().Name;
		}

		public static string GetSimpleName(this Assembly assembly)
		{
			return m_GetSimpleName(assembly);
		}
		
		public static bool ConfigFileExists(this Assembly assembly, string cfgFile)
		{
			string configFile = null;

			// A bare name such as "app.cfg" has an empty directory part, so it is joined to the
			// folder of assembly.Location; a name with a directory part is checked exactly as
			// given.
			if (string.IsNullOrEmpty(Path.GetDirectoryName(cfgFile)))
				configFile = Path.Combine(Path.GetDirectoryName(assembly.Location), cfgFile);
			else
				configFile = cfgFile;

			return File.Exists(configFile);
		}
	}
}
