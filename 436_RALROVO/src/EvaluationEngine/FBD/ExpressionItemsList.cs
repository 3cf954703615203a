using RALROVO.EvaluationEngine.FBD.Platforms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using System.Collections;
using System.Xml;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.EvaluationEngine.FBD
{
	/// <summary>
	/// Named list of expressions. The list can be evaluated, initialized, used for code generation
	/// and saved to or loaded from XML.
	/// </summary>
	public class ExpressionItemsList : IEnumerable
	{
		// Locals
		private string m_name;
		private ArrayList m_expressions;
		private string m_text_description;

		/// <summary>
		/// The name of the expression list
		/// </summary>
		public string Name
		{
			get
			{
				return m_name;
			}
			set {
			    m_name = value;
			}
		}

		public string TextDescription
		{
			get
			{
				return m_text_description;
			}
			set {
			    m_text_description = value;
			}
		}

		/// <summary>
		/// Constructor with the name and the text description of the list
		/// </summary>
		public ExpressionItemsList (string name, string text)
		{
			m_name = name;
			m_expressions = new ArrayList();
			m_text_description = text;
		}

		/// <summary>
		/// Constructor with the name of the list, the text description is empty
		/// </summary>
		public ExpressionItemsList (string name) : this(name, "")
		{
		}

		/// <summary>
		/// Linear search by exact, case-sensitive name; index ends as the position of the match, or
		/// the list count when nothing matches and null is returned.
		/// </summary>
		private ExpressionItem FindExpressionItem(string name, out int index)
		{
			index = 0;
			foreach (ExpressionItem item in m_expressions)
				if (item.Name == name)
					return item;
				else
					index++;
			return null;
		}

		/// <summary>
		/// When registered is true the name must not be present yet; when false it must be present.
		/// Either violation throws ArgumentException, so callers may use item and index without a
		/// null check.
		/// </summary>
		private void CheckExpression(string name, bool registered, out ExpressionItem item, out int index)
		{
			item = FindExpressionItem(name, out index);
			if (registered)
			{
				if (item != null)
					throw new System.ArgumentException(string.Format("Expression {0} is already registered.", name));
			}
			else 
			{
				if (item == null)
					throw new System.ArgumentException(string.Format("Expression {0} doesn't exist.", name));
			}
		}

		/// <summary>
		/// Insert expression to the definite index
		/// </summary>
		public void InsertExpression (string name, int index, FunctionNode expression)
		{
			ExpressionItem item;
			int item_index;
			// A duplicate name throws before the insert, so names stay unique within the list. The
			// index is checked by ArrayList.Insert and may equal the count to append.
			CheckExpression(name, true, out item, out item_index);
			m_expressions.Insert(index, new ExpressionItem(name, expression));
		}

		/// <summary>
		/// Adds an expression to the expression list
		/// </summary>
		public void AddExpression (string name, FunctionNode expression) 
		{
			ExpressionItem item;
			int index;
			// Rejects a duplicate name; the expression itself may be null, and SaveToXML then
			// skips it.
			CheckExpression(name, true, out item, out index);
			m_expressions.Add(new ExpressionItem(name, expression));
		}

		/// <summary>
		/// Removes all expressions from this expressions list.
		/// </summary>
		public void ClearAllExpressions () 
		{
			m_expressions.Clear();
		}

		/// <summary>
		/// Retrieves an expression from the expression list
		/// </summary>
		public FunctionNode this [string name]
		{
			get
			{
				ExpressionItem item;
				int index;
				// An unknown name throws ArgumentException instead of returning null.
				CheckExpression(name, false, out item, out index);
				return item.Expression;
			}
		}

		/// <summary>
		/// Retrieves an expression from the expression list
		/// </summary>
		public FunctionNode this [int index]
		{
			get
			{
				// Throws ArgumentOutOfRangeException for a bad index; the as-cast relies on the
				// list holding only ExpressionItem objects.
				return (m_expressions[index] as ExpressionItem).Expression;
			}
		}

		/// <summary>
		/// Deletes an expression from the expression list
		/// </summary>
		public void DeleteExpression (string name)
		{
			ExpressionItem item;
			int index;
			CheckExpression(name, false, out item, out index);
			m_expressions.RemoveAt(index);
		}

		public void DeleteExpression (int index)
		{
			m_expressions.RemoveAt(index);
		}

		/// <summary>
		/// Evaluates the expression list
		/// </summary>
		public void EvaluateList (Evaluation evaluation)
		{
			// Expressions are evaluated in list order, so an expression can use outputs computed
			// by earlier ones in the same pass.
			foreach (ExpressionItem item in m_expressions)
				evaluation.EvaluateSingleExpression(item.Expression);
		}

		public void GenerateCode (Evaluation evaluation, ICodeGenerator code_generator, CodeGeneration code_type)
		{
			foreach (ExpressionItem item in m_expressions)
			{
				// Every expression is bracketed by a Started and Ended call on the generator, in
				// list order.
				code_generator.ExpressionStarted(item);
				evaluation.GenerateCodeForSingleExpression(item.Expression, code_generator, code_type);
				code_generator.ExpressionEnded(item);
			}
		}

		/// <summary>
		/// Initializes the expression list
		/// </summary>
		/// <param name="evaluation"></param>
		/// <param name="reason"></param>
		public void InitializeList (Evaluation evaluation, InitializationReason reason)
		{
			foreach (ExpressionItem item in m_expressions)
				Evaluation.InitializeSingleExpression(evaluation, item.Expression, reason);
		}

		/// <summary>
		/// Returns enumerator of this collections. Method is required by IEnumerable interface implementation.
		/// </summary>
		public IEnumerator GetEnumerator ()
		{
			return m_expressions.GetEnumerator();
		}

		public void SaveToXML (XmlWriter text_writer, NodeCreationParameters node_creation_params)
		{
			text_writer.WriteStartElement("Expressions");
			text_writer.WriteAttributeString("Name", m_name);
            text_writer.WriteAttributeString("TextDescription", m_text_description);
            // Items with a null expression are left out of the file, so a save and load can shrink
            // the list.
            foreach (ExpressionItem item in m_expressions)
			if (item.Expression != null)
				item.SaveToXML(text_writer, node_creation_params);
			text_writer.WriteEndElement();
		}

		public void LoadFromXML (Hashtable loaded_nodes, NodeCreationParameters node_creation_params, XmlReader expression_list_node_reader, ImportMappings import_mappings)
		{
			// Loading replaces the current contents rather than merging into them.
			m_expressions.Clear();

			// A missing Name attribute gives the list the empty-GUID string as its name.
			if (expression_list_node_reader.GetAttribute("Name") != null)
				m_name = Auxiliary.StringFromXMLAttribute(expression_list_node_reader, "Name");
			else
				m_name = System.Guid.Empty.ToString();

			m_text_description = Auxiliary.StringFromXMLAttribute(expression_list_node_reader, "TextDescription");

			while (Auxiliary.ReadAndMoveToContent(expression_list_node_reader))
			{
				// Empty Expression elements are skipped and produce no item.
				if (expression_list_node_reader.NodeType == XmlNodeType.Element && !expression_list_node_reader.IsEmptyElement)
				{
					if (expression_list_node_reader.LocalName == "Expression")
					{
						string expression_name = Auxiliary.StringFromXMLAttribute(expression_list_node_reader, "Name");
						FunctionNode expression_node = ExpressionItem.LoadFromXML(loaded_nodes, node_creation_params, this, expression_list_node_reader, import_mappings);
						// Goes through AddExpression, so a duplicate expression name in the file
						// throws ArgumentException.
						if (expression_node != null)
							AddExpression(expression_name, expression_node);
					}
				}
				// Stops at the closing Expressions tag so the reader is left positioned for the
				// caller.
				if (expression_list_node_reader.LocalName == "Expressions" && expression_list_node_reader.NodeType == XmlNodeType.EndElement)
					break;
			}
		}
	}
}
