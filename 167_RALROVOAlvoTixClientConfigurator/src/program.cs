/*
 * Splits command-line arguments into key/value groups. A token starting with '-' or '/' opens a
 * new key, and each following token is added to that key's value list.
 */
using System;
using System.Windows.Forms;
using System.Collections;

namespace RALROVO.AlvoTix.Client.Configurator
{
	public class CommandLineParser
	{
		private ArrayList m_parameters = null;
		public ArrayList Parameters
		{
			get { return m_parameters; }
			set { m_parameters = value; }
		}
		public struct CommandLineParameter
		{
			public string Key;
			public ArrayList Values;

			/// <summary>
			/// The argument is never read. It only selects this constructor, which sets Key to ""
			/// and creates Values, unlike the default value, where both are null.
			/// </summary>
			public CommandLineParameter(bool init)
			{
				Key = "";
				Values = new ArrayList();
			}

			public ArrayList this[string name]
			{
				get{ return null; }
			}

			public string GetAllValues()
			{
				string name = "";
				foreach (string s in this.Values)
				{
					name += s;
				}
				return name;
			}
		}
  
		public CommandLineParser()
		{
			m_parameters = new ArrayList();
		}

		/// <summary>
		/// Case-insensitive by default, while the string indexer below matches keys
		/// case-sensitively.
		/// </summary>
		public bool HasKey(string key)
		{
			return this.HasKey(key, true);
		}

		public bool HasKey(string key, bool ignoreCase)
		{
			foreach (CommandLineParameter p in m_parameters)
			{
				if (p.Key == key || (ignoreCase == true && p.Key.ToUpper() == key.ToUpper()))
					return true;
			}
			return false;
		}

		public CommandLineParameter this[string key]
		{
			get
			{
				foreach (CommandLineParameter p in m_parameters)
				{
					if (p.Key == key)
						return p;
				}
				// When no key matches, this returns the default struct, where Key and Values are
				// null.
				return new CommandLineParameter();
			}
		}

		/// <summary>
		/// For example, ["a","-x","1","/y"] gives {"",["a"]}, {"x",["1"]}, {"y",[]}. A null array
		/// returns false and adds nothing.
		/// </summary>
		public bool ParseParameters(string[] arguments)
		{
			bool return_value	= false;
			if (arguments != null)
			{
				CommandLineParameter p	= new CommandLineParameter(true);
				foreach (string s in arguments)
				{
					if (s != null && s.Length > 0)
					{
						if (s[0] == '-' || s[0]=='/')
						{
							if (p.Key != "" || p.Values.Count > 0)
							{
								m_parameters.Add(p);
								p = new CommandLineParameter(true);
							}
							// TrimStart removes every leading copy of the first character, so
							// "--x" becomes "x".
							p.Key = s.TrimStart(s[0]);
						}
						else
							p.Values.Add(s);
					}
				}
				// The last group is always added, so an empty array still yields one parameter
				// with an empty key.
				m_parameters.Add(p);
				return_value = true;
			}
			return return_value;
		}
	}
}
