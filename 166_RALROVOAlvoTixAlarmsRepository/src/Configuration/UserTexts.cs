using System;
using System.Collections;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.AlarmsRepository.Configuration
{
    /// <summary>
    /// text SMSky alebo e-mailu je optinal, tek by to mali mat unique keyWordy
    /// </summary>
    public class UserTexts : IEnumerable
    {
        /// <summary>
        /// User texts keyed by their keyword
        /// </summary>
        private Hashtable mUserTexts;

        /// <summary>
        /// Gets count of user texts
        /// </summary>
        public int Count
        {
            get
            {
                return mUserTexts.Count;
            }
        }

        /// <summary>
        /// Gets item by its keyword
        /// </summary>
        public UserText this[string keyword]
        {
            get
            {
                foreach (DictionaryEntry de in mUserTexts)
                {
                    // Lookup is case-insensitive, but Add and Remove use the exact key, so texts
                    // differing only in case can exist together and only the first one found is
                    // returned.
                    if ((de.Key as String).ToUpper() == keyword.ToUpper())
                    {
                        return de.Value as UserText;
                    }
                }

                return null;
            }
        }

        public UserTexts()
        {
            mUserTexts = new Hashtable();
        }

        /// <summary>
        /// Adds user text to be used in messge subjects and body
        /// </summary>
        /// <param name="userText">
        /// Text to be added into collection
        /// </param>
        /// <returns>
        /// True if text has been added succesfully
        /// </returns>
        public bool Add(UserText userText)
        {
            // The first text with a keyword wins; later duplicates, including ones read from XML,
            // are dropped.
            if (!mUserTexts.ContainsKey(userText.Keyword))
            {
                mUserTexts.Add(userText.Keyword, userText);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes given text from the collection
        /// </summary>
        /// <param name="keyword">
        /// Keyword of the user text requested for removal
        /// </param>
        public void Remove(String keyword)
        {
            if (mUserTexts.ContainsKey(keyword))
            {
                mUserTexts.Remove(keyword);
            }
        }

        /// <summary>
        /// Vrati variable definicie vsetkych Msg textov v lc
        /// </summary>
        /// <param name="useGuidsInsteadOfNames">
        /// True if guids are to be used in variable aliases instead of fq variable names
        /// </param>
        public ArrayList GetAllVariables(bool useGuidsInsteadOfNames)
        {
            ArrayList ret_val = new ArrayList();

            foreach (DictionaryEntry de in mUserTexts)
            {
                UserText ut = de.Value as UserText;
                if (null != ut)
                {
                    ret_val.AddRange(ut.GetAllVariables(useGuidsInsteadOfNames));
                }
            }

            return ret_val;
        }

        /// <summary>
        /// Replaces the text stored under the former keyword with the text passed
        /// </summary>
        /// <param name="userText">
        /// New text to be used instead of old keyword
        /// </param>
        public void RefreshItem(string formerKeyword, UserText userText)
        {
            // If Add fails because the new keyword already belongs to another text, the old text
            // is still gone.
            mUserTexts.Remove(formerKeyword);
            Add(userText);
        }

        /// <summary>
        /// Zapise MessagingUserTexts
        /// </summary>
        public void SaveToXML(XmlWriter writer)
        {
            writer.WriteStartElement("MessagingUserTexts");

            // Hashtable order is not defined, so the saved order of texts can change from one save
            // to the next.
            foreach (DictionaryEntry de in mUserTexts)
            {
                UserText userText = de.Value as UserText;
                if (null != userText)
                {
                    userText.SaveToXml(writer);
                }
            }

            writer.WriteEndElement();
        }

        public void LoadFromXML(XmlNode node)
        {
            foreach (XmlNode xnu in node.ChildNodes)
            {
                if(xnu.Name == "UserText")
                {
                    UserText userText = UserText.LoadFromXml(xnu);

                    if (null != userText)
                    {
                        Add( userText );
                    }
                }
            }            
       }

        #region IEnumerable Members

        /// <summary>
        /// Gets enumerator for user texts
        /// </summary>
        /// <returns>
        /// Enumerator for user texts
        /// </returns>
        public IEnumerator GetEnumerator()
        {
            return mUserTexts.GetEnumerator();
        }

        #endregion
    }

    /// <summary>
    /// Loadne/storne sadu parts textu, ktore su potom nasledne pouzite v SMSke 
    /// alebo v e-mailovom subject / body
    /// + UserText je levelovo nad part-ov mohl by sa nazviat ako arbitrarne 
    /// jednoznake meno(ako Keyword)
    /// tomuto jednoznacnemu share nazvu (napr. SAINT7 = text1 # text4 #) teda zodpovedaju 
    /// konkretne(y) partsy (v tomto pripade po 2 parsty TextPart a VariableDefinition)
    /// </summary>
    public class UserText
    {
        /// <summary>
        /// Keyword of the text
        /// </summary>
        private string mKeyword;

        private ArrayList mTextParts;
        private ArrayList mVariables;

        #region Statics
        /// <summary>
        /// Gets regex pattern to be used to locate parts within the text
        /// </summary>
        public static string RegexPattern
        {
            get
            {
                // Marks # or #.# runs not preceded by an odd number of backslashes; these runs are
                // where variable values are placed.
                return "(?<=[\\w]*[^\\\\](?:\\\\\\\\)*)(?<value>(?:\\#+\\.\\#+|\\#+))";
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets collection of all variable definition within the text
        /// </summary>
        public ArrayList Variables
        {
            get
            {
                return
                    mVariables;
            }
        }

        /// <summary>
        /// Gets collection of all parts within the text. Parts can either be text parts
        /// or variable definitions.
        /// </summary>
        public ArrayList TextParts
        {
            get
            {
                return mTextParts;
            }
        }

        /// <summary>
        /// Gets/sets keyword of the text. Usually full variable name of an alarm is used.
        /// </summary>
        public string Keyword
        {
            get
            {
                return mKeyword;
            }
            set
            {
                mKeyword = value;
            }
        }
        #endregion

        #region Interface

        public UserText()
        {
            mTextParts = new ArrayList();
            mVariables = new ArrayList();
            // "unknown" stays as the keyword until one is assigned.
            mKeyword = "unknown";
        }


        /// <summary>
        /// Creates and returns string of all variables inside the text.
        /// </summary>
        /// <param name="useGuidsInsteadOfNames">
        /// True if guid's instead of full variable names are to be used
        /// </param>
        /// <returns>
        /// Collection of strings where each represents an item of {#}
        /// </returns>
        public ArrayList GetAllVariables(bool useGuidsInsteadOfNames)
        {
            ArrayList ret_val = new ArrayList();

            foreach (VariableDefinition vd in mVariables)
            {
                ret_val.Add(
                    string.Format("svc://{0}/{1}", vd.ConnectionName,
                    (useGuidsInsteadOfNames) ? vd.GUID.ToString() : vd.Name));
            }

            return ret_val;
        }
        #endregion

        #region Internal
        /// <summary>
        /// Saves the user message to the xml format
        /// </summary>
        internal void SaveToXml(XmlWriter writer)
        {
            writer.WriteStartElement("UserText");
            writer.WriteAttributeString("Keyword", mKeyword);
            writer.WriteStartElement("TextParts");

            foreach (UserTextPart utp in mTextParts)
            {
                utp.SaveToXml(writer);
            }

            writer.WriteEndElement();
            writer.WriteStartElement("Variables");

            foreach (VariableDefinition vd in mVariables)
            {
                vd.SaveToXml(writer);
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }


        /// <summary>
        /// Loads the user message from the xml format
        /// </summary>
        internal static UserText LoadFromXml(XmlNode node)
        {
            // A missing Keyword attribute gives whatever Auxiliary.StringFromXMLAttribute returns
            // in place of the "unknown" default.
            string keyword = Auxiliary.StringFromXMLAttribute(node.Attributes["Keyword"]);
            UserText ut = new UserText();
            ut.Keyword = keyword;

            foreach (XmlNode xn in node)
            {
                switch (xn.Name)
                {
                    case "TextParts":
                        foreach (XmlNode xnpart in xn)
                        {
                            if (xnpart.LocalName == "TextPart")
                            {
                                UserTextPart utp = UserTextPart.LoadFromXml(xnpart);
                                if (null != utp)
                                {
                                    ut.TextParts.Add(utp);
                                }
                            }
                        }
                        break;
                    case "Variables":
                        foreach (XmlNode xnvardef in xn)
                        {
                            if (xnvardef.LocalName == "VariableDefinition")
                            {
                                VariableDefinition vd = VariableDefinition.LoadFromXml(xnvardef);
                                if (null != vd)
                                {
                                    ut.Variables.Add(vd);
                                }
                            }
                        }
                        break;
                }
            }

            return ut;
        }

        #endregion
    }
}
