/*
 * Handles the "fbd" language for code units: it creates function block diagram documents and
 * checks stored XML text. An fbdGraph element in the expected namespace is what marks text as this
 * language, and its codeKind attribute gives the kind.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using System.IO;
using System.Xml;

namespace RALROVO.SharkPLC.IDE.Definitions.ProjectModel
{
    internal class FbdLanguage : ICodeUnitDocumentLanguage
    {
        public const string LanguageName = "fbd";

        public string Name { get { return LanguageName; } }

        public ICodeUnitDocument CreateDocument(Item codeUnit)
        {
            ICodeUnitDocument codeUnitDocument = new FbdGraph(codeUnit, true);
            return codeUnitDocument;
        }

        /// <summary>
        /// Returns true only when an fbdGraph element in that namespace appears somewhere ahead in
        /// the stream. Malformed XML, or no such element, gives false.
        /// </summary>
        public bool GetCanBeCreatedFrom(StreamReader text)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(text))
                {
                    if (reader.ReadToFollowing("fbdGraph", "http://dev.jalmedor.eu/shark-ide-2"))
                        return true;
                }
            }
            catch (XmlException)
            {
            }
            return false;
        }

        /// <summary>
        /// Falls back to Program in three cases: the element is missing (the reader is then at the
        /// end and the attribute read gives null), the codeKind attribute is absent or does not
        /// parse, or the XML is malformed.
        /// </summary>
        public CodeUnitKind GetKind(StreamReader text)
        {
			try
			{
				using (XmlReader reader = XmlReader.Create(text))
				{
					reader.ReadToFollowing("fbdGraph", "http://dev.jalmedor.eu/shark-ide-2");

					if (System.Enum.TryParse(reader.GetAttribute("codeKind"), out CodeUnitKind codeKind))
					{
						return codeKind;
					}
				}
			}
			catch (XmlException)
			{
			}
			return CodeUnitKind.Program;
        }
    }
}
