using System;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.EvaluationEngine.FBD.Variables
{
	/// <summary>
	/// collective struct of value attributes that <C>IVariable</C> implementers can
	/// be asked for and that can be populated with data in for of <C>IVariable.SetValue</C> calls
	/// </summary>
	public struct ValueAttributes
	{
		/// <summary>
		/// Value type. Copies passed out through out parameters are snapshots and do not track
		/// later changes.
		/// </summary>
		public ValueAttributes(RuntimeValueAttributes runtime_attrs)
		{
			RuntimeAttributes = runtime_attrs;
		}
		public RuntimeValueAttributes RuntimeAttributes;

		public void SaveToXML(System.Xml.XmlWriter text_writer)
		{
			RuntimeAttributes.SaveToXML(text_writer);
		}

		public static ValueAttributes NowAndGood
		{
			get
			{
				// Each read builds a new instance stamped with the current UTC time, not a shared
				// cached value.
				return new ValueAttributes(new 
							RuntimeValueAttributes(DateTime.UtcNow, ValueQuality.Good));
			}
		}
        /// <summary>
        /// This is a special instantiator for manual values.
        /// </summary>
        public static ValueAttributes NowAndGoodManual
        {
            get
            {
                return new ValueAttributes(
                    new RuntimeValueAttributes(DateTime.UtcNow, ValueQuality.Good | ValueQuality.Manual));
            }
        }
		public static ValueAttributes MinAndBad
		{
			get
			{
				// DateTime.MinValue stamps the value as older than any real update.
				return new ValueAttributes(new 
					RuntimeValueAttributes(DateTime.MinValue, ValueQuality.Bad));
			}
		}
	}
}
