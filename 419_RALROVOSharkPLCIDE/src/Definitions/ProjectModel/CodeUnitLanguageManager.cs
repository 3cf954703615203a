using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace RALROVO.SharkPLC.IDE.Definitions.ProjectModel
{
    /// <summary>
    /// The code-unit document languages the loaded modules bring (ST, FBD…; their classes implement
    /// <see cref="ICodeUnitDocumentLanguage"/> and are exported no other way, so they are found among
    /// the loaded assemblies' types), written from its callers: their names, and the language and kind
    /// of an existing file. <see cref="UnknownLanguage"/> takes what no other language recognises.
    /// </summary>
    public sealed class CodeUnitLanguageManager
    {
        private static readonly Lazy<CodeUnitLanguageManager> m_Current = new Lazy<CodeUnitLanguageManager>(() => new CodeUnitLanguageManager(), true);

        private readonly ICodeUnitDocumentLanguage[] m_Languages;
        private readonly ICodeUnitDocumentLanguage m_Unknown = new UnknownLanguage();

        public static CodeUnitLanguageManager Current => m_Current.Value;

        private CodeUnitLanguageManager()
        {
            m_Languages = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(GetLoadableTypes)
                .Where(t => typeof(ICodeUnitDocumentLanguage).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract
                            && t != typeof(UnknownLanguage) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                .Select(t => (ICodeUnitDocumentLanguage)Activator.CreateInstance(t, true))
                .ToArray();
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        public IEnumerable<ICodeUnitDocumentLanguage> Languages => m_Languages.Concat(new[] { m_Unknown });

        /// <summary>The languages' names, "unknown" last.</summary>
        public IEnumerable<string> LanguageTypes => Languages.Select(x => x.Name);

        public ICodeUnitDocumentLanguage GetLanguage(string name) =>
            Languages.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.InvariantCultureIgnoreCase)) ?? m_Unknown;

        /// <summary>The first language that can take the file's text.</summary>
        public ICodeUnitDocumentLanguage GetLanguageFromFile(string fileName)
        {
            foreach (var language in m_Languages)
            {
                using (var reader = new StreamReader(fileName))
                    if (language.GetCanBeCreatedFrom(reader))
                        return language;
            }
            return m_Unknown;
        }

        public CodeUnitKind GetKindFromFile(ICodeUnitDocumentLanguage language, string fileName)
        {
            using (var reader = new StreamReader(fileName))
                return language.GetKind(reader);
        }
    }
}
