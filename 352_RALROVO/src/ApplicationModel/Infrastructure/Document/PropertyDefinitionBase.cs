/*
 * Defines the shared machinery of a property definition. Public Get, Set, Refresh and the
 * default-value queries first defer to an IPropertyDefinitionOverride on the target, or to one
 * supplied by the property. Otherwise they go through a per target and property
 * PropertyFlagsState, which caches computed flags and forwards to the abstract GetInternal,
 * SetInternal, RefreshInternal and HasDefaultValueInternal of the implementing property. States
 * are cached on the record found in KeyManager's key map. When no record exists, a short-lived
 * state over a plain TupleKey is used and upgraded to a PropertyKey only when needed. Derived
 * definitions share their root BaseProperty, which keys every lookup.
 */
#pragma warning disable 1591 // "missing documentation"
using System;
using System.Linq;
using System.Windows;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.Core.Extensions;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
	[System.Diagnostics.DebuggerDisplay("property, Name = {Name}")]
	public abstract partial class PropertyDefinitionBase: IDefinitionChunk
	{
		/// <summary>
		/// Caches three tri-state answers in m_ComputedFlags, two bits each, so each is computed at
		/// most once until invalidated.
		/// </summary>
		sealed public class PropertyFlagsState
		{
			[Flags]
			enum Flags
			{
				/// <summary>
				/// Per pair, zero means not yet computed, one bit means true and the other false;
				/// for example HasInternalFlag is 0x1 for true, 0x2 for false, mask 0x3.
				/// </summary>
				HasInternalFlagUnknown	= 0x00000000,
				HasInternalFlag			= 0x00000001,
				HasNotInternalFlag		= 0x00000002, 
				HasInternalFlagMask		= 0x00000003,

				IsSettableUnknown		= 0x00000000,
				IsSettable				= 0x00000004, 
				IsNotSettable			= 0x00000008,
				IsSettableMask			= 0x0000000c, 

				HasDefaultValueUnknown	= 0x00000000,
				HasDefaultValue			= 0x00000040, 
				HasNotDefaultValue		= 0x00000080, 
				HasDefaultValueMask		= 0x000000c0, 
			}

			/// <summary>
			/// Either a full PropertyKey or a dummy TupleKey; Target and BaseProperty are read from
			/// it in both cases.
			/// </summary>
			TupleKey m_Key;

			public object Target { get { return m_Key.Target; } }
			/// <summary>
			/// First access upgrades a dummy key to a PropertyKey and stores it, so IsDummyState
			/// turns false from then on.
			/// </summary>
			public PropertyKey Key { get { return m_Key as PropertyKey ?? (PropertyKey)(m_Key = PropertyKey.Create(this.Target , BaseProperty)); } }
			public TupleKey TupleKey { get { return m_Key; } }
			public PropertyDefinitionBase BaseProperty { get { return (PropertyDefinitionBase)m_Key.Index; } }
			public bool IsDummyState { get { return !(m_Key is PropertyKey); } }

			PropertyDefinitionBase m_PropertyImplementation;
			/// <summary>
			/// Resolved once per state: the property assigned to the target's definition, falling
			/// back to BaseProperty when none is found.
			/// </summary>
			public PropertyDefinitionBase PropertyImplementation { get { return m_PropertyImplementation ?? (m_PropertyImplementation = BaseProperty.GetImplementingPropertyFor(Target) ?? BaseProperty) ; } }

			int m_ComputedFlags;

			public bool HasInternalFlag
			{
				get
				{
					// Set never clears this pair, so once computed the answer stays for the life
					// of this state object.
					while(TestFlags( Flags.HasInternalFlagMask , Flags.HasInternalFlagUnknown))
						AddFlags(BaseProperty.HasInternalFlag(Target) ? Flags.HasInternalFlag : Flags.HasNotInternalFlag);
					
					return TestFlags(Flags.HasInternalFlagMask, Flags.HasInternalFlag);
				}
			}

			public bool IsSettable
			{
				get
				{
					// A settable answer needs the property not readonly, the target's
					// IsReadonlyProperty false, and either no SettableOnce flag or a value still
					// at its default; so a SettableOnce property accepts one write.
					while(TestFlags( Flags.IsSettableMask , Flags.HasInternalFlagUnknown))
					{
						Flags flags = Flags.HasInternalFlagUnknown;

						if( !BaseProperty.IsReadonly &&
							!BaseProperties.IsReadonlyProperty.Get(Target) &&
							(( BaseProperty.Flags & PropertyFlags.SettableOnce) == 0 || HasDefaultValue))
						{
							flags = Flags.IsSettable;
						}
						else
							flags = Flags.IsNotSettable;

						AddFlags(flags);
					}

					return TestFlags(Flags.IsSettableMask, Flags.IsSettable);
				}
			}

			public bool HasDefaultValue
			{
				get
				{
					// With a full key the implementing property is asked directly.
					if(m_Key is PropertyKey)
					{
						while(TestFlags( Flags.HasDefaultValueMask , Flags.HasInternalFlagUnknown))
							AddFlags(PropertyImplementation.HasDefaultValueInternal(this) ? Flags.HasDefaultValue : Flags.HasNotDefaultValue);
					}
					else
					{
						while(TestFlags( Flags.HasDefaultValueMask , Flags.HasInternalFlagUnknown))
						{
							bool res = false;
							// A dummy key first tries the fast path, which may answer without a
							// full key.
							if( !this.PropertyImplementation.TryHasDefaultValueInternalFastPath(this , out res))
							{
								//since the m_Key is a dummy one we need to create a full fledged one and proceed normally
								m_Key = PropertyKey.Create(Target , BaseProperty);
								res = PropertyImplementation.HasDefaultValueInternal(this);
							}

							AddFlags(res ? Flags.HasDefaultValue : Flags.HasNotDefaultValue);
						}
					}

					return TestFlags(Flags.HasDefaultValueMask, Flags.HasDefaultValue);
				}
			}


			/// <summary>
			/// Builds a full key at once; used when a record exists to cache the state on.
			/// </summary>
			public PropertyFlagsState(PropertyDefinitionBase baseprop, object target)
			{
				this.m_Key = PropertyKey.Create(target, baseprop);
			}

			/// <summary>
			/// Keeps a dummy key, as GetState does when the key map has no record for the pair.
			/// </summary>
			public PropertyFlagsState(TupleKey dummyKey)
			{
				this.m_Key = dummyKey;
			}

			public void Refresh()
			{
				PropertyImplementation.RefreshInternal(this);
			}

			public object Get()
			{
				return PropertyImplementation.GetInternal(this);
			}

			/// <summary>
			/// A new value can change whether the property is default and, for SettableOnce,
			/// whether it is settable, so both pairs are dropped; the internal-flag pair stays.
			/// </summary>
			public void Set(object value)
			{
				// invalidate computed flags
				ClearFlags(Flags.HasDefaultValue | Flags.IsSettable | Flags.HasNotDefaultValue | Flags.IsNotSettable);
				PropertyImplementation.SetInternal(this, value);
			}

			private bool TestFlags(Flags mask, Flags value)
			{
				// Example: flags 0x41, mask 0xc0, value 0x40 gives 0x40 == 0x40, so true.
				return (m_ComputedFlags & (int)mask) == (int)value;
			}

			/// <summary>
			/// Lock-free OR: if another thread changed the field between the read and the exchange,
			/// the loop retries with the value it found, so no concurrent update is lost.
			/// </summary>
			private void AddFlags(Flags newflags)
			{
				var oldValue = m_ComputedFlags;
				while (true)
				{
					var prevValue = System.Threading.Interlocked.CompareExchange(ref m_ComputedFlags, (oldValue | (int)newflags), oldValue);
					if (prevValue == oldValue)
						break;
					oldValue = prevValue;
				}
			}

			/// <summary>
			/// Same retry pattern as AddFlags, clearing bits with AND NOT.
			/// </summary>
			private void ClearFlags(Flags flagsToClear)
			{
				var oldValue = m_ComputedFlags;
				while (true)
				{
					var prevValue = System.Threading.Interlocked.CompareExchange(ref m_ComputedFlags, (oldValue & ~(int)flagsToClear), oldValue);
					if (prevValue == oldValue)
						break;
					oldValue = prevValue;
				}
			}
		}

		/// <summary>
		/// This is the definition itself for a root definition, and the root's BaseProperty for a
		/// derived one, so keys and states are shared across the derived copies.
		/// </summary>
		public readonly PropertyDefinitionBase			BaseProperty;
		public readonly bool							IsReadonly;
		public readonly bool							IsInternalCategory;
		public readonly bool							IsCopyable;
		/// <summary>
		/// Always the negation of IsCopyable.
		/// </summary>
		public readonly bool							IsNotCopyable;
		public readonly PropertyFlags					Flags;

		public readonly object							Metadata;

		#region Virtual members

		public abstract Type PropertyValueType { get; }

		protected abstract void RefreshInternal(PropertyFlagsState state);
		protected abstract object GetInternal(PropertyFlagsState state);
		protected abstract void SetInternal(PropertyFlagsState state, object value);
		protected abstract bool HasDefaultValueInternal(PropertyFlagsState state);

		/// <summary>
		/// Without a record in the key map, a fresh dummy state is returned each call and never
		/// cached, so its computed flags are not kept between calls.
		/// </summary>
		protected PropertyFlagsState GetState(object target)
		{
			var key = new TupleKey(target , BaseProperty);
			PropertyFlagsState state = null;
			object x;
			KeyManagerPropertyRecord rec;

			if( !KeyManager.m_KeyMap. TryGetValue(key , out x) )
			{
				state = new PropertyFlagsState(key);
				return state;
			}

			rec = (KeyManagerPropertyRecord)x;

			state = (PropertyFlagsState)rec.StateCache;

			if( null == state)
			{
				state = new PropertyFlagsState(this.BaseProperty, target);
				// CompareExchange installs the new state only if the slot is still null; otherwise
				// the state already cached wins and ours is discarded, so concurrent callers share
				// one instance.
				state = (PropertyFlagsState)(System.Threading.Interlocked.CompareExchange(ref rec.StateCache , state , null) ?? state);
			}

			return state;
		}

		/// <summary>
		/// Drops the cached state so the next GetState builds a new one and recomputes every flag.
		/// </summary>
		protected void RemoveState(object target)
		{
			var key = new TupleKey(target , BaseProperty);
			PropertyFlagsState state = null;
			object x;
			KeyManagerPropertyRecord rec;

			if( !KeyManager.m_KeyMap. TryGetValue(key , out x) )
			{
				//need to add valid key since the value might be already present
				rec = PropertyKey.CreateRecord(target, BaseProperty);
			}
			else
			{
				rec = (KeyManagerPropertyRecord)x;
			}

			state = (PropertyFlagsState)rec.StateCache;
			if(null != state)
			{
				// Clears the slot only if it still holds the state read above; a state installed
				// meanwhile is kept.
				System.Threading.Interlocked.CompareExchange(ref rec.StateCache , null , state);
			}
		}

		public object DefaultValue { get; protected set; }

		#endregion


		/// <summary>
		/// Every definition starts as its own BaseProperty; the derived-definition constructor
		/// replaces it afterwards.
		/// </summary>
		private PropertyDefinitionBase(PropertyFlags flags = PropertyFlags.Normal, object metadata = null)
		{
			this.BaseProperty = this;
			this.Flags = flags;
			this.Metadata = metadata;

			// When HasAnyFlag reports neither category, Normal is added to Flags.
			if (! this.HasAnyFlag(PropertyFlags.CategoryInternal | PropertyFlags.CategoryNormal))
				Flags |= PropertyFlags.Normal;

			IsReadonly = 0 != (flags & PropertyFlags.Readonly);
			IsInternalCategory = 0 != (flags & PropertyFlags.CategoryInternal);
			IsCopyable = 0 != (flags & PropertyFlags.Copyable);
			IsNotCopyable = !IsCopyable;
		}
		

		public PropertyDefinitionBase(string name, PropertyFlags flags = PropertyFlags.Normal, object metadata = null)
			: this(  flags , metadata)
		{
			if (name == null)
				throw new System.ArgumentNullException();

			this.Name = name;
			// ShortName is the last dot-separated segment, so "Layout.Width" gives "Width" and a
			// name without dots is its own short name.
			this.ShortName = name.Split('.').Last();
		}

		private PropertyDefinitionBase(string name, string shortName, PropertyFlags flags = PropertyFlags.Normal, object metadata = null)
			: this(  flags , metadata)
		{
			if (name == null)
				throw new System.ArgumentNullException();
			if (shortName == null)
				throw new System.ArgumentNullException();

			this.Name = name;
			this.ShortName = shortName;
		}

		/// <summary>
		/// Takes the base's name, short name and flags, its metadata unless one is given, and its
		/// root BaseProperty, so both definitions reach the same states and keys.
		/// </summary>
		public PropertyDefinitionBase(PropertyDefinitionBase baseprop, object metadata = null)
			: this(baseprop.Name, baseprop.ShortName, baseprop.Flags, metadata ?? baseprop.Metadata)
		{
			if (baseprop == null)
				throw new System.ArgumentNullException();

			this.BaseProperty = baseprop.BaseProperty;
		}


		public string Name { get; private set; }
		public string ShortName { get; private set; }
		

		public PropertyKey GetPropertyKey(object target)
		{
			if (target == null)
				throw new ArgumentNullException();

			// The key is built on the root BaseProperty, so a derived definition yields the same
			// key as its base.
			return PropertyKey.Create(target, this.BaseProperty);
		}


		public void Refresh(object target) 
		{
			if (target == null)
				throw new System.ArgumentNullException("target", string.Format("the target must not be null when querying a value of the property '{0}'", Name));

			// Definitions that implement the override interface are treated as ordinary targets
			// rather than handling the call themselves.
			if (target is IPropertyDefinitionOverride && !(target is PropertyDefinitionBase))
			{
				((IPropertyDefinitionOverride)target).Refresh();
				return;
			}

			// Get, Set, HasDefaultValue and TryGetNonDefaultValue resolve in the same order:
			// target override, then property-supplied override, then per-target state.
			if(this is IPropertyDefinitionOverrideSource)
			{
				IPropertyDefinitionOverride ov = ((IPropertyDefinitionOverrideSource)this).GetOverrideFor(target);
				if(ov != null)
				{
					ov.Refresh();
					return;
				}
			}

			GetState(target).Refresh();
		}

		public object Get(object target)
		{
			if (target == null)
				throw new System.ArgumentNullException("target", string.Format("the target must not be null when querying a value of the property '{0}'", Name));

			if (target is IPropertyDefinitionOverride && !(target is PropertyDefinitionBase))
				return ((IPropertyDefinitionOverride)target).Get(this);

			if(this is IPropertyDefinitionOverrideSource)
			{
				IPropertyDefinitionOverride ov = ((IPropertyDefinitionOverrideSource)this).GetOverrideFor(target);
				if(ov != null)
					return ov.Get(this);
			}

			PropertyFlagsState state = GetState(target);

			//redirect only the overridable properties that aren't internal
			if(state.HasInternalFlag || !this.Flags.HasFlag(PropertyFlags.Overridable))
				return state.Get();

			// SourceOverrideAttribute may name another object to read from; the read then repeats
			// on that object under the same rules until one has no redirect.
			var redirectedTarget = AttributePropertyDefinition.SourceOverrideAttribute.Get(state.TupleKey);
			if(redirectedTarget==null)
				return state.Get();

			return Get(redirectedTarget);
		}

		/// <summary>
		/// Sets the property's value
		/// </summary>
		/// <param name="target"></param>
		/// <param name="value"></param>
		public void Set(object target, object value) 
		{
			if (target == null)
				throw new System.ArgumentNullException("target", string.Format("the target must not be null when setting a value of the property '{0}'", Name));

			if (target is IPropertyDefinitionOverride && !(target is PropertyDefinitionBase))
			{
				((IPropertyDefinitionOverride)target).Set(this, value);
				return;
			}

			if(this is IPropertyDefinitionOverrideSource)
			{
				IPropertyDefinitionOverride ov = ((IPropertyDefinitionOverrideSource)this).GetOverrideFor(target);
				if(ov != null)
				{
					ov.Set(this, value);
					return;
				}
			}

			// Throws when the property is readonly, the target is readonly, or a SettableOnce
			// property has already left its default.
			PropertyFlagsState state = GetState(target);

			if (!state.IsSettable)
				throw new System.InvalidOperationException(
					string.Format("the property '{0}' is not in settable state", Name));

			// For these two properties the cached state on this target is dropped before writing,
			// creating a record if none exists, so later lookups start from a new state; the write
			// still goes through the state fetched above.
			if (this == BaseProperties.IsReadonlyProperty || this == BaseProperties.IsInternalProperty)
				RemoveState(target);

			state.Set(value);
		}

		/// <summary>
		///     <para>Checks whether the property's value for the target is its default value</para>
		/// </summary>
		/// <returns>Returns <value>true</value> if the property holds its default value for the target</returns>
		public bool HasDefaultValue(object target) 
		{
			if (target == null)
				throw new System.ArgumentNullException("target", string.Format("the target must not be null when querying a value of the property '{0}'", Name));

			if (target is IPropertyDefinitionOverride && !(target is PropertyDefinitionBase))
				return ((IPropertyDefinitionOverride)target).HasDefaultValue(this);

			if(this is IPropertyDefinitionOverrideSource)
			{
				IPropertyDefinitionOverride ov = ((IPropertyDefinitionOverrideSource)this).GetOverrideFor(target);
				if(ov != null)
					return ov.HasDefaultValue(this);
			}

			PropertyFlagsState state = GetState(target);
			// The answer is cached in the state until a Set through that state clears it.
			return state.HasDefaultValue;
		}

		/// <summary>
		///     <para>The property's value for the target when it is not its default value</para>
		/// </summary>
		/// <returns>Returns <value>false</value> (and the default value) if the property holds its default value for the target</returns>
		public bool TryGetNonDefaultValue(object target, out object value)
		{
			if (target == null)
				throw new System.ArgumentNullException("target", string.Format("the target must not be null when querying a value of the property '{0}'", Name));

			if (target is IPropertyDefinitionOverride && !(target is PropertyDefinitionBase))
				return ((IPropertyDefinitionOverride)target).TryGetNonDefaultValue(this, out value);

			if(this is IPropertyDefinitionOverrideSource)
			{
				IPropertyDefinitionOverride ov = ((IPropertyDefinitionOverrideSource)this).GetOverrideFor(target);
				if(ov != null)
					return ov.TryGetNonDefaultValue(this, out value);
			}

			// When default, the out value is the definition's DefaultValue rather than a read from
			// the target; otherwise Get runs, redirection included.
			if (HasDefaultValue(target))
			{
				value = DefaultValue;
				return false;
			}

			value = Get(target);
			return true;
		}

		public bool HasInternalFlag(object target)
		{
			if( target == null)
				throw new ArgumentNullException("target", string.Format("the target must not be null when querying a value of the property '{0}'", Name));

			// Overrides are never internal; otherwise the category flag or the target's own
			// IsInternalProperty value decides.
			if( target is IPropertyDefinitionOverride || this is IPropertyDefinitionOverrideSource )
				return false;

			return IsInternalCategory || BaseProperties.IsInternalProperty.Get(target);
		}

		public bool IsSettable(object target)
		{
			if(target == null)
				throw new System.ArgumentNullException("target", string.Format("the target must not be null when querying a value of the property '{0}'", Name));

			// Override targets and sources are reported settable without a check; Set leaves the
			// decision to the override.
			if (target is IPropertyDefinitionOverride || this is IPropertyDefinitionOverrideSource)
				return true;

			PropertyFlagsState state = GetState(target);
			return state.IsSettable;
		}

		public bool IsDefinedFor(object target)
		{
			if (target == null)
				throw new System.ArgumentNullException("target", string.Format("the target must not be null when querying a value of the property '{0}'", Name));

			// Unlike Get and Set, this branch also routes property definitions that implement the
			// override interface.
			if(target is IPropertyDefinitionOverride)
				return ((IPropertyDefinitionOverride)target).IsDefinedFor(this);

			if(this is IPropertyDefinitionOverrideSource)
			{
				IPropertyDefinitionOverride ov = ((IPropertyDefinitionOverrideSource)this).GetOverrideFor(target);
				if(ov != null)
					return ov.IsDefinedFor(this);
			}

			// Defined when the target's definition has an assigned property with this Name.
			return GetImplementingPropertyFor(target) != null;
		}


		/// <summary>
		/// The default declines, so a dummy-key state is upgraded to a full key before
		/// HasDefaultValueInternal runs; derived properties may answer here and return true.
		/// </summary>
		protected virtual bool TryHasDefaultValueInternalFastPath(PropertyFlagsState state, out bool result)
		{
			result = false;
			return false;
		}


		#region Event Definitions
		
		internal static readonly EventDefinition<(object Target, PropertyDefinitionBase Property)> m_PropertyChangedEvent = ApplicationEvents.PropertyChangedEvent;

		/// <summary>
		/// A target exposing its own notification gets the full Name first; the application-wide
		/// event is published afterwards with the target and this definition.
		/// </summary>
		internal void RaisePropertyChangedOnTarget(object target)
		{
			if(target is IExposedChangedNotificationMethod)
				((IExposedChangedNotificationMethod)target).RaisePropertyChanged(Name);

			m_PropertyChangedEvent.Publish((target, this));
		} 

		#endregion

		internal static PropertyDictionary BasicPropertyRepository= new PropertyDictionary("internal", true);

		internal static PropertyDictionary InternalPropertyRepository = new PropertyDictionary("internal", true);


		/// <summary>
		/// A distinct object, comparable only by reference.
		/// </summary>
		public static readonly object UnsetValue = new object();

		public PropertyDefinitionBase GetImplementingPropertyFor(object target)
		{
			// Before the DefinitionManager is initialized, internal-category properties resolve to
			// themselves; afterwards the lookup is by Name and gives null when absent.
			if( !DefinitionManager.Current.Initialized && IsInternalCategory)
				return this;

			PropertyDefinitionBase property = null;
			DefinitionManager.Current.GetDefinition(target).AssignedProperties.TryGetValue(Name, out property);
			return property;
		}

		public override string ToString()
		{
			return "prop " + Name;
		}
	}


}
