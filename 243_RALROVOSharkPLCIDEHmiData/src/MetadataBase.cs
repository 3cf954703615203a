using RALROVO.Core.Persistence.Serialization;

using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	/// <summary>
	/// Defines the <see cref="MetadataBase" />.
	/// </summary>
	public abstract class MetadataBase : IRalrovoSerializable
	{
		/// <summary>
		/// Defines the XML_PROPERTY_metadata.
		/// </summary>
		public const string XML_PROPERTY_metadata = "metadata";

		/// <summary>
		/// Defines the m_Metadata.
		/// </summary>
		private Dictionary<string, ValueBase> m_Metadata;

		/// <summary>
		/// Gets the DefaultName.
		/// </summary>
		public abstract string DefaultName { get; }

		/// <summary>
		/// Gets the TypeId.
		/// </summary>
		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid( GetType() );

		/// <summary>
		/// The ReadFrom.
		/// </summary>
		/// <param name="reader">The reader<see cref="IReader"/>.</param>
		public virtual void ReadFrom( IReader reader )
		{
			// Items in the list that are not MetadataItemBase are dropped silently by OfType.
			List<MetadataItemBase> metadataItems = reader
				.ReadListOfAbstractObjects( "http://dev.vendor.example/shark-hmi", XML_PROPERTY_metadata )
				.OfType<MetadataItemBase>()
				.ToList();

			// ToList never returns null, so in practice this only skips the loop when the list is
			// empty.
			if( metadataItems != null && metadataItems.Count() > 0 )
			{
				foreach( var metadataItem in metadataItems )
				{
					// The dynamic cast makes AddMetadata bind to the runtime type of Value, so a
					// stored int becomes a GenericValue<int> rather than a GenericValue<object>. A
					// repeated key overwrites the earlier value, and the last item wins.
					this.AddMetadata( metadataItem.Key, ( (dynamic)metadataItem ).Value );
				}
			}
		}

		/// <summary>
		/// The WriteTo.
		/// </summary>
		/// <param name="writer">The writer<see cref="IWriter"/>.</param>
		public virtual void WriteTo( IWriter writer )
		{
			// Each value is dispatched dynamically to the factory, which only handles int, string
			// and Uri. Values of any other type give null and are filtered out, so they are not
			// saved.
			var metadataItems = m_Metadata.Select( kvp => MetadataItemFactory.Create( kvp.Key, (dynamic)kvp.Value ) )
				.Where( metadataItem => metadataItem != null )
				.Cast<MetadataItemBase>()
				.ToArray();

			// The metadata element is omitted entirely when there is nothing to write, and
			// ReadFrom then sees an empty list.
			if( metadataItems.Count() > 0 )
			{
				writer.WriteListOfAbstractObjects( "http://dev.vendor.example/shark-hmi", XML_PROPERTY_metadata, metadataItems );
			}
		}

		/// <summary>
		/// Gets the metadata value stored under the given key.
		/// </summary>
		/// <param name="key">The key<see cref="string"/>.</param>
		/// <returns>The <see cref="ValueBase"/>, or null when the key is unknown.</returns>
		public ValueBase this[ string key ]
		{
			get
			{
				ValueBase value;
				if( m_Metadata.TryGetValue( key, out value ) )
				{
					return value;
				}

				return null;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MetadataBase"/> class.
		/// </summary>
		public MetadataBase()
		{
			m_Metadata = new Dictionary<string, ValueBase>();
		}

		/// <summary>
		/// The AddMetadata.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="key">The key<see cref="string"/>.</param>
		/// <param name="value">The value<see cref="T"/>.</param>
		public void AddMetadata<T>( string key, T value )
		{
			// For an existing key the stored value object is updated in place, and its original
			// type is kept.
			if( m_Metadata.ContainsKey( key ) )
			{
				m_Metadata[ key ].Value = value;
				return;
			}

			m_Metadata.Add( key, new GenericValue<T>( value ) );
		}

		/// <summary>
		/// The GetValue.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="key">The key<see cref="string"/>.</param>
		/// <param name="defaultValue">The defaultValue<see cref="T"/>.</param>
		/// <returns>The <see cref="T"/>.</returns>
		public T GetValue<T>( string key, T defaultValue = default( T ) )
		{
			// The default is returned both when the key is absent and, through GetValue on the
			// stored value, when the value cannot be supplied as T.
			T returnValue = defaultValue;
			var valueBase = this[ key ];
			if( valueBase != null )
			{
				returnValue = valueBase.GetValue( defaultValue );
			}

			return returnValue;
		}

		/// <summary>
		/// The GetMetadataKeys.
		/// </summary>
		/// <returns>The <see cref="IEnumerable{string}"/>.</returns>
		public IEnumerable<string> GetMetadataKeys()
		{
			return m_Metadata.Select( metadataItem => metadataItem.Key ).ToArray();
		}

		/// <summary>
		/// The GetMetadataKeys.
		/// </summary>
		/// <typeparam name="TValue"></typeparam>
		/// <returns>The <see cref="IEnumerable{string}"/>.</returns>
		public IEnumerable<string> GetMetadataKeys<TValue>()
		{
			return m_Metadata.Where( metadataItem => metadataItem.Value is GenericValue<TValue> ).Select( metadataItem => metadataItem.Key ).ToArray();
		}

		/// <summary>
		/// The GetMetadataKeyValuePairs.
		/// </summary>
		/// <typeparam name="TValue"></typeparam>
		/// <returns>The <see cref="IEnumerable{Tuple{string, TValue}}"/>.</returns>
		public IEnumerable<Tuple<string, TValue>> GetMetadataKeyValuePairs<TValue>()
		{
			return m_Metadata.Where( metadataItem => metadataItem.Value is GenericValue<TValue> ).Select( metadataItem => Tuple.Create( metadataItem.Key, metadataItem.Value.GetValue( default( TValue ) ) ) ).ToArray();
		}
	}
}
