// Stand-in for AvalonEdit's XmlFoldingStrategy (ICSharpCode.AvalonEdit.Folding), written from its caller,
// the SharkPLC IDE's text-parser preview (320): one folding per XML element that spans more than one
// line, named by its start tag; a reader error stops the foldings and gives its offset.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Folding
{
	public class XmlFoldingStrategy
	{
		/// <summary>Whether a folded element shows its attributes in its name.</summary>
		public bool ShowAttributesWhenFolded { get; set; }

		public IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, XmlReader reader, out int firstErrorOffset)
		{
			var foldings = new List<NewFolding>();
			var open = new Stack<(int offset, int line, string name)>();
			firstErrorOffset = -1;
			try
			{
				while (reader.Read())
				{
					var info = (IXmlLineInfo)reader;
					if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
					{
						// the reader's position is just past '<'
						int start = document.GetOffset(info.LineNumber, info.LinePosition - 1);
						open.Push((start, info.LineNumber, StartTagText(reader)));
					}
					else if (reader.NodeType == XmlNodeType.EndElement && open.Count > 0)
					{
						var element = open.Pop();
						if (info.LineNumber > element.line)
						{
							// past "</name>"
							int end = document.GetOffset(info.LineNumber, info.LinePosition + reader.Name.Length + 1);
							foldings.Add(new NewFolding(element.offset, end) { Name = element.name });
						}
					}
				}
			}
			catch (XmlException ex)
			{
				if (ex.LineNumber >= 1 && ex.LineNumber <= document.LineCount)
					firstErrorOffset = document.GetOffset(ex.LineNumber, ex.LinePosition);
			}
			return foldings.OrderBy(f => f.StartOffset).ToList();
		}

		private string StartTagText(XmlReader reader)
		{
			var text = new StringBuilder("<").Append(reader.Name);
			if (ShowAttributesWhenFolded && reader.MoveToFirstAttribute())
			{
				do
					text.Append(' ').Append(reader.Name).Append("=\"").Append(reader.Value).Append('"');
				while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
			return text.Append('>').ToString();
		}
	}
}
