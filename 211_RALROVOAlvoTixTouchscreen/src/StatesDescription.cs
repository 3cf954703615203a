/*
 * Reads every State child of a StatesDescription element, in document order, through
 * StateDescription.LoadFromXML, passing on the definition path and valueProvider. The results go
 * into the States array. An empty element yields a zero-length array rather than null.
 */
using System;
using System.Windows.Forms;
using System.Timers;
using System.Collections;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.Touchscreen
{
	public struct StatesDescription
	{
		public StateDescription[] States;

		public static StatesDescription LoadFromXML(XmlReader reader, string definiton_file_path, VisualsManipulation valueProvider)
		{
			ArrayList _list = new ArrayList();
			if(!reader.IsEmptyElement)
			{
				while(Auxiliary.ReadAndMoveToContent(reader))
				{
					// An exception while reading one State drops that state only, and the
					// remaining states are still read.
					try
					{
						if(reader.NodeType == XmlNodeType.EndElement)
						{
							// Its own end tag ends it (a plain continue would skip the check below).
							if(reader.LocalName == "StatesDescription")
								break;
							continue;
						}

						switch(reader.LocalName)
						{
							case "State":
								_list.Add(StateDescription.LoadFromXML(reader, definiton_file_path, valueProvider));
								break;
						}
					}
					catch
					{
					}

					if(reader.LocalName == "StatesDescription" && reader.NodeType == XmlNodeType.EndElement)
						break;

				}
			}

			StatesDescription _result = new StatesDescription();
			_result.States = new StateDescription[_list.Count];
			_list.CopyTo(_result.States);
			return _result;
		}
	}
}
