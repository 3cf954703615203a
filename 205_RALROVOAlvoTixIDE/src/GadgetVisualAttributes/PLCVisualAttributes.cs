/*
 * Holds one shared PLCSchemaVisualAttributes instance that is built once in the static
 * constructor; instances of this class carry no state of their own.
 */
using Northwoods.Go;
using RALROVO.AlvoTix.HW.Interface;
using RALROVO.AlvoTix.Engine;

using RALROVO.AlvoTix.IDE.Gadgets;

using System.Windows.Forms;
using System.Media;

using RALROVO.EvaluationEngine;

namespace RALROVO.AlvoTix.IDE.GadgetVisualAttributes
{
    public class PLCVisualAttributes
    {
        /// <summary>
        /// Built before the class is first used and never reassigned afterwards.
        /// </summary>
        private static readonly PLCSchemaVisualAttributes defaultSchemaAttributes;
        static PLCVisualAttributes()
        {
            //Default values fr schema document
            defaultSchemaAttributes = new PLCSchemaVisualAttributes();
        }

        public PLCVisualAttributes()
        {
        }
    }
}
