/*
 * Holds a touchscreen localisation dictionary read from XML. XmlSerializer fills SerializerList
 * with id and translation items, and FillHashtable then copies them into a hashtable used for
 * lookups. Only LoadDictionary calls FillHashtable, so a dictionary created any other way has
 * empty lookups. On any load error an empty dictionary is returned, so GetTranslatedText returns
 * the original text for every id.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace RALROVO.AlvoTix.Touchscreen
{
	[XmlType("dictionaryItem", Namespace = "http://dev.scada-vendor.example/alvotix/touchscreen/localization")]
	public class DictionaryItem
	{
		private string mId;
		private string mTranslation;

		[XmlAttribute("id")]
		public string Id
		{
			get
			{
				return mId;
			}
			set
			{
				mId = value;
			}
		}

		[XmlElement("translation")]
		public string Translation
		{
			get
			{
				return mTranslation;
			}
			set
			{
				mTranslation = value;
			}
		}

		/// <summary>
		/// Parameterless constructor used by XmlSerializer.
		/// </summary>
		public DictionaryItem()
		{ }

		public DictionaryItem(string id, string translation)
		{
			mId = id;
			mTranslation = translation;
		}
	}

	[XmlInclude(typeof(DictionaryItem))]
	[XmlRoot("touchscreenDictionary", Namespace = "http://dev.scada-vendor.example/alvotix/touchscreen/localization")]
	public class LocalizationDictionary
	{
		internal const string DictionaryNamespace = "http://dev.scada-vendor.example/alvotix/touchscreen/localization";

		[XmlIgnore]
		private Hashtable mDictionary;

		[XmlAttribute("language")]
		public string Language;

		private ArrayList mSerializerList;

		/// <summary>
		/// The property has no setter, so the serializer adds items to the list the constructor
		/// creates; each item element becomes a DictionaryItem.
		/// </summary>
		[XmlArray("dictionary")]
		[XmlArrayItem("item")]
		public ArrayList SerializerList
		{
			get
			{
				return mSerializerList;
			}
		}

		internal static LocalizationDictionary LoadDictionary(string fileName)
		{
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(LocalizationDictionary));
				using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
				{
					XmlReaderSettings settings = new XmlReaderSettings();
					// DTDs are ignored and no resolver is set, so external references are not
					// fetched.
					settings.DtdProcessing = DtdProcessing.Ignore;
					settings.XmlResolver = null;
					using (XmlReader xmlReader = XmlReader.Create(fs, settings))
					{
						LocalizationDictionary dictionary = (LocalizationDictionary)serializer.Deserialize(xmlReader);
						dictionary.FillHashtable();
						return dictionary;
					}
				}
			}
			catch (Exception)
			{
				// A missing file, unreadable XML or any other exception yields an empty
				// dictionary.
				return new LocalizationDictionary();
			}
		}

		public LocalizationDictionary()
		{
			mSerializerList = new ArrayList();
			mDictionary = new Hashtable();
		}

		private void FillHashtable()
		{
			mDictionary.Clear();
			for (int i = 0; i < mSerializerList.Count; i++)
			{
				DictionaryItem dictionaryItem = mSerializerList[i] as DictionaryItem;
				if (dictionaryItem != null)
				{
					// Entries that are not DictionaryItem are skipped, and for a duplicate id the
					// later item overwrites the earlier one.
					mDictionary[dictionaryItem.Id] = dictionaryItem.Translation;
				}
			}			
		}

		internal string GetTranslatedText(string id, string original)
		{
			// Example: with {"ok" → "Aceptar"}, ("ok", "OK") gives "Aceptar" and ("cancel",
			// "Cancel") gives "Cancel". A stored null translation is returned as null.
			if (mDictionary.ContainsKey(id))
				return mDictionary[id] as string;

			return original;
		}

		/// <summary>
		/// Unlike GetTranslatedText, this returns null for an unknown id.
		/// </summary>
		internal string this[string id]
		{
			get
			{
				return mDictionary[id] as string;
			}
		}
	}
}
