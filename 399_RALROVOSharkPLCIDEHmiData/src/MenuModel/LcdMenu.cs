using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.HmiData.MenuModel
{
	/// <summary>
	/// Abstract base class for all menu gadgets.
	/// </summary>
	public abstract class LcdMenuGadget : IRalrovoSerializable
	{
		private const string XML_SCHEMA_namespace = "http://dev.vendor.example/xml/lcd";

		public const string XML_ELEMENT_subItems = "subItems";

		protected const string XML_ELEMENT_text = "text";
		protected const string XML_ELEMENT_stringFormat = "stringFormat";
		protected const string XML_ELEMENT_valueStateMappings = "valueStateMappings";
		protected const string XML_ELEMENT_variable = "variable";

		public abstract string DefaultName
		{
			get;
		}

		public List<LcdMenuGadget> SubItems { get; set; }
		public LcdMenuGadget()
		{
			this.SubItems = new List<LcdMenuGadget>();
		}

		public virtual Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid( GetType() ); }
		}

		public virtual void ReadFrom(IReader reader)
		{
			// Entries that are not LcdMenuGadget are dropped.
			var subItems = reader.ReadListOfAbstractObjects(XML_SCHEMA_namespace, XML_ELEMENT_subItems)
				as IList<IRalrovoSerializable>;
			// When nothing usable was read, the existing SubItems list is kept, so no empty list
			// replaces it.
			if (subItems != null && subItems.OfType<LcdMenuGadget>().Any() == true)
			{
				this.SubItems = subItems.OfType<LcdMenuGadget>().ToList();
			}
		}

		public virtual void WriteTo(IWriter writer)
		{

			// An empty or null list writes no element at all, and reading that back keeps the list
			// created by the constructor.
			if (this.SubItems != null && this.SubItems.Count > 0)
			{
				writer.WriteListOfObjects(XML_SCHEMA_namespace, XML_ELEMENT_subItems, this.SubItems);
			}
		}
	}

	/// <summary>
	/// The root of a text-display menu: backlight delay, scroll speed and the top-level gadgets.
	/// </summary>
	public class LcdMenu : IRalrovoSerializable
	{
		private const string XML_SCHEMA_namespace = "http://dev.vendor.example/xml/lcd";

		public const string XML_ELEMENT_menu = "menu";
		public const string XML_ELEMENT_lcdMenu = "lcdMenu";

		public const string XML_ELEMENT_backlightDelay = "backlightDelay";
		public const string XML_ELEMENT_scrollSpeed = "scrollSpeed";

		public const int DEFAULT_BacklightDelay = 30;
		public const int DEFAULT_ScrollSpeed = 5;

		#region [Properties]

		public int BacklightDelay { get; set; }
		public int ScrollSpeed { get; set; }
		public List<LcdMenuGadget> Menu { get; set; }
		#endregion

		public LcdMenu()
		{
			this.BacklightDelay = DEFAULT_BacklightDelay;
			this.ScrollSpeed = DEFAULT_ScrollSpeed;
			this.Menu = new List<LcdMenuGadget>();
		}

		public string DefaultName
		{
			get
			{
				return XML_ELEMENT_lcdMenu;
			}
		}

		/// <summary>
		/// This root is not looked up by type id, so the property throws when asked.
		/// </summary>
		public Guid TypeId
		{
			get { throw new NotSupportedException(); }
		}

		public void ReadFrom(IReader reader)
		{
			// Missing elements fall back to 30 for the backlight delay and 5 for the scroll speed.
			this.BacklightDelay = reader.ReadValueAsElement<int>(XML_SCHEMA_namespace, XML_ELEMENT_backlightDelay, DEFAULT_BacklightDelay);
			this.ScrollSpeed = reader.ReadValueAsElement<int>(XML_SCHEMA_namespace, XML_ELEMENT_scrollSpeed, DEFAULT_ScrollSpeed);

			var menu = reader.ReadListOfAbstractObjects(XML_SCHEMA_namespace, XML_ELEMENT_menu);

			// Unlike SubItems, the menu is always replaced, even by an empty list.
			this.Menu = menu.OfType<LcdMenuGadget>().ToList();
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsElement<int>(XML_SCHEMA_namespace, XML_ELEMENT_backlightDelay, this.BacklightDelay);
			writer.WriteValueAsElement<int>(XML_SCHEMA_namespace, XML_ELEMENT_scrollSpeed, this.ScrollSpeed);


			if (this.Menu != null && this.Menu.Count > 0)
			{
				writer.WriteListOfObjects(XML_SCHEMA_namespace, XML_ELEMENT_menu, this.Menu);
			}
		}
	}
	/// <summary>
	/// Collection backed by an immutable-style array: every change builds a new array and records
	/// its hash as a version stamp.
	/// </summary>
	public class ValueStateMappings : IRalrovoSerializable, ICollection<ValueStateMapping>
	{
		private const string XML_SCHEMA_namespace = "http://dev.vendor.example/xml/lcd";
		private const string XML_ELEMENT_valueStateMappings = "valueStateMappings";
		private const string XML_ELEMENT_mapping = "mapping";

		#region Inner Array implementation
		private ValueStateMapping[] m_Mappings;
		/// <summary>
		/// Reference hash of the current array; enumeration compares it to notice when the array
		/// was swapped.
		/// </summary>
		private int m_ArrayHash;

		/// <summary>
		/// The number of slots mapped to stored states.
		/// </summary>
		public int Count
		{
			get
			{
				if (m_Mappings != null)
					return m_Mappings.Length;
				return 0;
			}
		}

		public string DefaultName
		{
			get
			{
				return XML_ELEMENT_valueStateMappings;
			}
		}

		/// <summary>
		/// Type id lookup is not supported for this collection and throws.
		/// </summary>
		public Guid TypeId
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Intitialized a new instance with the specified state mappings.
		/// </summary>
		/// <param name="mappings">The states.</param>
		public ValueStateMappings(params ValueStateMapping[] mappings) : this((IEnumerable<ValueStateMapping>)mappings)
		{
		}

		/// <summary>
		/// Initializes a new instance with the value state mapping of the specified collection.
		/// </summary>
		/// <param name="source">The collection.</param>
		public ValueStateMappings(IEnumerable<ValueStateMapping> source)
		{
			// Throws when source is null, because ToArray is called on it.
			this.AddRange(source);
		}

		/// <summary>
		/// Initializes a new instance without any state.
		/// </summary>
		public ValueStateMappings()
		{
		}

		public void WriteTo(IWriter writer)
		{
			// Writes each mapping as a mapping element inside a valueStateMappings element.
			writer.WriteListOfObjects<ValueStateMapping>(XML_SCHEMA_namespace, XML_ELEMENT_valueStateMappings, XML_ELEMENT_mapping, this);
		}

		/// <summary>
		/// Replaces the whole content with what was read; earlier mappings are discarded.
		/// </summary>
		public void ReadFrom(IReader reader)
		{
			UpdateInnerArray(
				reader.ReadListOfObjects<ValueStateMapping>(
					XML_SCHEMA_namespace, XML_ELEMENT_valueStateMappings, XML_ELEMENT_mapping).ToArray()
				);
		}

		#endregion Inner Array implementation

		#region Collection Implementation

		public bool IsReadOnly { get { return false; } }

		/// <summary>
		/// Adds an item to the collection.
		/// </summary>
		/// <param name="item">The object to add to the collection.</param>
		public void Add(ValueStateMapping item)
		{
			if (m_Mappings == null)
			{
				// The first item sets the array without going through UpdateInnerArray, so the
				// version stamp stays unchanged.
				m_Mappings = new ValueStateMapping[] { item };
			} else
			{
				ValueStateMapping[] newArray = new ValueStateMapping[m_Mappings.Length + 1];
				m_Mappings.CopyTo(newArray, 0);
				newArray[m_Mappings.Length] = item;
				UpdateInnerArray(newArray);
			}
		}

		/// <summary>
		/// Adds a range of objects to the collection.
		/// </summary>
		/// <remarks>
		/// This method is an extension of the ICollection interface original definition.
		/// </remarks>
		/// <param name="items">The items.</param>
		public void AddRange(IEnumerable<ValueStateMapping> items)
		{
			ValueStateMapping[] array = items.ToArray();
			if (m_Mappings == null)
			{
				// When the collection is empty the caller's array becomes the store and the
				// version stamp is not updated.
				m_Mappings = array;
			} else
			{
				ValueStateMapping[] newArray = new ValueStateMapping[m_Mappings.Length + array.Length];
				m_Mappings.CopyTo(newArray, 0);
				array.CopyTo(newArray, m_Mappings.Length);
				UpdateInnerArray(newArray);
			}
		}

		private void UpdateInnerArray(ValueStateMapping[] newArray)
		{
			if (newArray == null)
			{
				m_Mappings = null;
				m_ArrayHash = 0;
				return;
			}

			m_Mappings = newArray;
			// The stamp is the array's identity hash, not its content, so it changes only when a
			// new array is put in place.
			m_ArrayHash = newArray.GetHashCode();
		}

		private void CheckOperation(int oldHash)
		{
			if (oldHash != m_ArrayHash)
				throw new InvalidOperationException("Inner collection was modified during the process of enumeration.");
		}

		private IEnumerable<ValueStateMapping> Enumerate()
		{
			// The version is captured before the first item; any Add, Remove or Clear afterwards
			// makes the next step throw.
			int version = m_ArrayHash;
			if (m_Mappings == null)
				yield break;

			foreach (var s in m_Mappings)
			{
				CheckOperation(version);
				yield return s;
			}
		}

		/// <summary>
		/// Removes all items from the collection.
		/// </summary>
		public void Clear()
		{
			UpdateInnerArray(null);
		}

		/// <summary>
		/// Determines whether the collection contains a specific value.
		/// </summary>
		/// <param name="item">The object to locate in the collection.</param>
		/// <returns>true if item is found in the collection; otherwise, false.</returns>
		public bool Contains(ValueStateMapping item)
		{
			// Uses the default equality of ValueStateMapping.
			return m_Mappings != null && m_Mappings.Contains(item);
		}

		/// <summary>
		/// Copies the elements of the collection to an System.Array, starting at a particular System.Array index.
		/// </summary>
		/// <param name="array">The one-dimensional System.Array that is the destination of the elements copied from collection.
		/// The System.Array must have zero-based indexing.</param>
		/// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">arrayIndex is less than 0.</exception>
		/// <exception cref="System.ArgumentNullException">array is null.</exception>
		/// <exception cref="System.ArgumentException">
		/// array is multidimensional.
		/// -or-
		/// arrayIndex is equal to or greater than the length of array.
		/// -or-
		/// The number of elements in the source collection is greater than the available space from arrayIndex
		/// to the end of the destination array.
		/// </exception>
		public void CopyTo(ValueStateMapping[] array, int arrayIndex)
		{
			// An empty collection copies nothing and does not check its arguments.
			if (m_Mappings != null)
				m_Mappings.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Removes the first occurrence of a specific object from the collection.
		/// </summary>
		/// <param name="item">The object to remove from the collection.</param>
		/// <returns>true if item was successfully removed from the collection; otherwise, false. This method also
		/// returns false if item is not found in the original collection.</returns>
		public bool Remove(ValueStateMapping item)
		{
			if (m_Mappings == null)
				return false;

			// Only the first match is removed; for example removing the item at index 1 of [a,b,c]
			// gives [a,c].
			int index = Array.IndexOf(m_Mappings, item);
			if (index != -1)
			{
				// Removing the last remaining item leaves an empty array rather than null, so
				// Count becomes 0.
				ValueStateMapping[] newArray = new ValueStateMapping[m_Mappings.Length - 1];
				if (index > 0)
				{
					Array.Copy(m_Mappings, 0, newArray, 0, index);
				}
				if (index < m_Mappings.Length)
				{
					Array.Copy(m_Mappings, index + 1, newArray, index, m_Mappings.Length - index - 1);
				}
				UpdateInnerArray(newArray);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>A System.Collections.Generic.IEnumerator that can be used to iterate through the collection.</returns>
		/// <exception cref="System.InvalidOperationException">Collection was modified during enumeration.</exception>
		public IEnumerator<ValueStateMapping> GetEnumerator()
		{
			return this.Enumerate().GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion Collection Implementation
	}
	/// <summary>
	/// Maps one numeric value to the text shown for it.
	/// </summary>
	public class ValueStateMapping : IRalrovoSerializable
	{
		private const string XML_SCHEMA_namespace = "http://dev.vendor.example/xml/lcd";
		private const string XML_ELEMENT_mapping = "mapping";
		private const string XML_ATTRIBUTE_value = "value";
		private const string XML_ATTRIBUTE_text = "text";

		public string DefaultName { get { return XML_ELEMENT_mapping; } }

		/// <summary>
		/// Type id lookup is not supported here and throws.
		/// </summary>
		public Guid TypeId { get { throw new NotSupportedException(); } }

		public decimal Value { get; set; }
		public string Text { get; set; }

		public void ReadFrom(IReader reader)
		{
			// A missing value reads as 0; text has no default.
			Value = reader.ReadValueAsAttribute<decimal>(XML_SCHEMA_namespace, XML_ATTRIBUTE_value, 0m);
			Text = reader.ReadValueAsAttribute<string>(XML_SCHEMA_namespace, XML_ATTRIBUTE_text);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<decimal>(XML_SCHEMA_namespace, XML_ATTRIBUTE_value, Value);
			writer.WriteValueAsAttribute<string>(XML_SCHEMA_namespace, XML_ATTRIBUTE_text, Text);
		}
	}
}
