/*
 * Keeps an ordered list of named expressions with unique names and runs them in insertion order.
 * Evaluation, code generation and initialization each walk the list and pass every root node to
 * Evaluation, and code generation brackets each expression with ExpressionStarted and
 * ExpressionEnded calls. Names are checked by a linear scan that throws ArgumentException on a
 * duplicate add or a missing name. Saving writes an Expressions element around each item's own
 * XML, and loading clears the list and rebuilds it from the Expression elements.
 */
using System;
using System.Collections;
using System.Xml;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Platforms;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.EvaluationEngine.FBD
{
// ************************************************************************
	public class ExpressionItemsList: IEnumerable
	{
        private string m_name;
        /// <summary>
        /// ExpressionItem objects in insertion order; the int indexer, DeleteExpression(int) and
        /// the enumerator all follow this order.
        /// </summary>
        private ArrayList m_expressions;
        private string m_text_description;

        public string Name
		{
            get { return m_name; }
            set { m_name = value; }
		}

        public string TextDescription
        {
            get { return m_text_description; }
            set { m_text_description = value; }
        }

        public ExpressionItemsList(string name, string text)
			{
                m_name = name;
                m_expressions = new ArrayList();
                m_text_description = text;
			}

        /// <summary>
        /// Chains through the one-argument constructor, so the name and the description both start
        /// as empty strings.
        /// </summary>
        public ExpressionItemsList() : this("")
        {
        }

        public ExpressionItemsList(string name) : this(name, "")
        {
        }

        // *************** PRIVATE METHODS ********************
        private ExpressionItem FindExpressionItem(string name, out int index)
        {
            // On a miss, index ends equal to the item count, e.g. 3 for a three-item list; callers
            // use it only when the item was found.
            index = 0;
            foreach (ExpressionItem item in m_expressions)
            {
                if (item.Name == name)
                    return item;
                ++index;
            }

            return null;
        }

        /// <summary>
        /// With registered set to true the name must not be present yet; with false it must be
        /// present. The failing case throws ArgumentException.
        /// </summary>
        private void CheckExpression(string name, bool registered, out ExpressionItem item, out int index)
        {
            item = FindExpressionItem(name, out index);

            if (registered)
            {
                if (item != null)
                    throw new ArgumentException(String.Format("Expression {0} is already registered.", name));
            }
            else
            if (item == null)
                throw new ArgumentException(String.Format("Expression {0} doesn't exist.", name));
        }

        // *************** PUBLIC METHODS ********************
        public void InsertExpression(string name, int index, FunctionNode expression)
        {
            // Check if the expression is already registered

            ExpressionItem item;
            int dummy;

            // ArrayList.Insert accepts an index from 0 to Count and throws
            // ArgumentOutOfRangeException otherwise; this happens after the name check has passed.
            CheckExpression(name, true, out item, out dummy);

            // The expression isn't registered, so register it
            m_expressions.Insert(index, new ExpressionItem(name, expression));
        }

        public void AddExpression(string name, FunctionNode expression)
        {
            // Check if the expression is already registered

            ExpressionItem item;
            int dummy;

            CheckExpression(name, true, out item, out dummy);

            // The expression isn't registered, so register it
            m_expressions.Add(new ExpressionItem(name, expression));
        }

        public void ClearAllExpressions()
        {
            m_expressions.Clear();
        }

        public FunctionNode this[string name]
        {
            get 
            {
                ExpressionItem result;
                int dummy;

                CheckExpression(name, false, out result, out dummy);

                return result.Expression;
            }
        }

        public FunctionNode this[int index]
        {
            get
            {
                // An index outside the list throws ArgumentOutOfRangeException from ArrayList.
                return (m_expressions[index] as ExpressionItem).Expression;
            }
        }

        public void DeleteExpression(string name)
        { 
            ExpressionItem result;
            int index;

            CheckExpression(name, false, out result, out index);

            m_expressions.RemoveAt(index);
        }

        public void DeleteExpression(int index)
        {
            m_expressions.RemoveAt(index);
        }

        public void EvaluateList(Evaluation evaluation)
        {
            foreach (ExpressionItem item in m_expressions)
            {
                evaluation.EvaluateSingleExpression(item.Expression);
            }
        }

        public void GenerateCode(Evaluation evaluation, ICodeGenerator code_generator, CodeGeneration code_type)
        {
            foreach (ExpressionItem item in m_expressions)
            {
                code_generator.ExpressionStarted(item);
                evaluation.GenerateCodeForSingleExpression(item.Expression, code_generator, code_type);
                code_generator.ExpressionEnded(item);
            }
        }

        public void InitializeList(Evaluation evaluation, InitializationReason reason)
        {
            foreach (ExpressionItem item in m_expressions)
            {
                Evaluation.InitializeSingleExpression(evaluation, item.Expression, reason);
            }
        }

        /// <summary>
        /// Items with no root node are skipped. An item whose root was already written earlier in
        /// the same save writes nothing either.
        /// </summary>
        public void SaveToXML(XmlWriter text_writer, NodeCreationParameters node_creation_params)
        {
			text_writer.WriteStartElement("Expressions");
            text_writer.WriteAttributeString("Name", m_name);
            text_writer.WriteAttributeString("TextDescription", m_text_description);
            
            foreach (ExpressionItem item in m_expressions)
            {
                if (item.Expression != null)
                    item.SaveToXML(text_writer, node_creation_params);
            }
            
            text_writer.WriteEndElement();
        }

        /// <summary>
        /// A missing Name attribute gives the text of Guid.Empty as the name. Expressions are added
        /// through AddExpression, so a repeated name in the XML throws ArgumentException partway
        /// through the load. An Expression element with no FunctionNode is dropped, and reading
        /// ends at the end tag of Expressions.
        /// </summary>
        public void LoadFromXML(Hashtable loaded_nodes, NodeCreationParameters node_creation_params, 
            XmlReader expression_list_node_reader, ImportMappings import_mappings)
        {
            m_expressions.Clear();

            // reading the name and text description
            if (expression_list_node_reader.GetAttribute("Name") != null)
                m_name = Auxiliary.StringFromXMLAttribute(expression_list_node_reader, "Name");
            else
                m_name = Guid.Empty.ToString();

            m_text_description = Auxiliary.StringFromXMLAttribute(expression_list_node_reader, "TextDescription");

            while(Auxiliary.ReadAndMoveToContent(expression_list_node_reader))
            {
                if (expression_list_node_reader.NodeType == XmlNodeType.Element && !expression_list_node_reader.IsEmptyElement && expression_list_node_reader.LocalName == "Expression")
                {
                    string name = Auxiliary.StringFromXMLAttribute(expression_list_node_reader, "Name");

                    FunctionNode node = ExpressionItem.LoadFromXML(loaded_nodes, node_creation_params, this, 
                        expression_list_node_reader, import_mappings);

					if (node != null) AddExpression(name, node);
				}

				if (expression_list_node_reader.LocalName == "Expressions" && expression_list_node_reader.NodeType == XmlNodeType.EndElement) return;
			}
		}

        // *************** IENUMERABLE INTERFACE METHODS ********************
        public IEnumerator GetEnumerator()
        { return m_expressions.GetEnumerator(); }
	}
	// ************************************************************************
}
