/*
 * Splits command-line arguments into key/value groups: an argument starting with '-' or '/' starts
 * a new key, and the plain arguments after it become its values. Groups accumulate in Parameters
 * and can be looked up with the indexer or HasKey.
 */
#region Using directives

using System;
using System.Collections;

#endregion

namespace RALROVO.AlvoTix.Client.Configurator
{
	/// <summary>
	/// Parser for command line switches
	/// </summary>
	public class CommandLineParser
	{
		private ArrayList m_parameters;

		public struct CommandLineParameter
		{
			public string Key;
			public ArrayList Values;

			public ArrayList this[string name] 
			{
				get 
				{
					return null;
				}
			}

			/// <summary>
			/// The init argument is unused. Calling this constructor gives Values a list, whereas a
			/// default struct leaves Key and Values null.
			/// </summary>
			public CommandLineParameter(bool init)
			{
				Key = "";
				Values = new ArrayList();
			}

			public string GetAllValues()
			{
				string all_values = "";
				foreach(string Value in Values)
				{
					// Values are joined with no separator, so "a" and "b" give "ab".
					all_values += Value;
				}
				return all_values;
			}
		};

		public ArrayList Parameters
		{
			get { return m_parameters; }
			set	{ m_parameters = value; }
		}

		public CommandLineParameter this[string key] 
		{
			get 
			{
				// The match is exact and case-sensitive, and the first match wins. An unknown key
				// returns a default struct whose Key and Values are null.
				foreach(CommandLineParameter parameter in m_parameters)
				{
					if(parameter.Key == key)
					{
						return parameter; 
					}
				}
				return new CommandLineParameter();
			}
		}

		public CommandLineParser()
		{
			m_parameters = new ArrayList();
		}


		public bool HasKey(string key)
		{
			return HasKey(key, true);
		}

		/// <summary>
		/// With ignoreCase the uppercased forms are compared. The one-argument overload passes
		/// true, unlike the indexer.
		/// </summary>
		public bool HasKey(string key, bool ignoreCase) 
		{
			foreach(CommandLineParameter parameter in m_parameters)
			{
				if(parameter.Key == key)
				{
					return true;
				}
				else if(ignoreCase && parameter.Key.ToUpper() == key.ToUpper())
				{
					return true;
				}
			}
			return false;
		}

		public bool ParseParameters(string[] arguments) 
		{
			if(arguments != null)
			{
				CommandLineParameter parameter = new CommandLineParameter(true);

				// After the loop the last group is added unconditionally, so an empty array yields
				// one entry with Key "" and no values.
				foreach(string argument in arguments)
				{
					if(argument != null && argument.Length > 0)
					{
						if(argument[0] == '-' || argument[0] == '/')
						{
							// New key -> add current key/value to list
							if(parameter.Key != "" || parameter.Values.Count > 0)
							{
								m_parameters.Add(parameter);
								parameter = new CommandLineParameter(true);
							}
							// TrimStart removes only repeats of the first character: "--out" gives
							// "out", but "-/x" gives "/x".
							parameter.Key = argument.TrimStart(argument[0]);
						}
						else
						{
							// Values
							parameter.Values.Add(argument);
						}
					}
				}

				// Add last key/value
				m_parameters.Add(parameter);
				return true;
			}
			else
			{
				return false;
			}

		}
	}
}
