/*
 * Builds objects from a type or type id plus a flat list of subitems, and copies objects property
 * by property. Create resolves the type, instantiates it, calls oncreated, applies the subitems
 * through ProcessSubitems and then calls finish. The prototype overload first turns nested
 * subprototypes into created objects. DeepInto copies the copyable, writable, non-default property
 * values, and both DeepCopy overloads use it before recursing over child lists.
 */
#pragma warning disable 1591 // "missing documentation"
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions;
using Node = RALROVO.ApplicationModel.Data.TreeModel;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{ 
	/// <summary>
	/// <para>Factory class used to manufacture objects from prototypes
	/// and to deep-copy objects together with their copyable property values.</para>
	/// </summary>
	[InheritedExport]
	public class Factory
	{
		/// <summary>
		/// Exports are read from the container only on first use of Current; InheritedExport makes
		/// every subclass an export of Factory too.
		/// </summary>
		static Lazy<Factory[]> m_Factories = new Lazy<Factory[]>(
				() => GlobalContext.Container.GetExportedValues<Factory>().ToArray());

		public static Factory Current
		{
			get
			{
				// Current is the first exported factory; with no exports, indexing the empty array
				// throws.
				return m_Factories.Value[0];
			}
		}

		/// <summary>
		/// Subitems are read in order: a setter applies its property and value, a property
		/// definition takes the next element as its value, and anything else becomes a child when
		/// result is a TreeModel.
		/// </summary>
		void ProcessSubitems(object result, Action<object> oncreated, Action<object> finish, object[] subitems)
		{
			for (int i = 0; i < subitems.Length; ++i)
			{
				var subitem = subitems[i];

				if (subitem is FactoryPrototypeSetter) // {Id=Name, Value=Property Value}
				{
					var setterValue = ((FactoryPrototypeSetter)subitem).Value;
					// A nested prototype is instantiated with the same callbacks, so its oncreated
					// and finish run before the outer object's finish.
					if (setterValue is FactoryPrototype)
						setterValue = ((FactoryPrototype)setterValue).Instantiate<object>(oncreated, finish);

					((FactoryPrototypeSetter)subitem).Property.Set(result, setterValue);
					continue;
				}

				if (subitem is PropertyDefinitionBase) // foo, {bar, baz}
				{
					// Pair form {P, 5} sets P to 5; a delegate in the value slot is invoked with
					// the new object, so the value can be computed from result.
					var val = subitems[i + 1];
					val = val is Delegate ? ((Delegate)val).DynamicInvoke(result) : val;


					((PropertyDefinitionBase)subitem).Set(result, val);
					// Skips the value just consumed so it is not treated as a subitem of its own.
					++i;
					continue;
				}


				// For results that are not TreeModel, plain subitems are dropped.
				if(result is TreeModel)
					((TreeModel)result).Children.Add(subitem);
			}
		}

		/// <summary>
		/// Instantiates a new instance of an object based on its prototype.
		/// </summary>
		public object Create(Type t, string typeid, Action<object> oncreated, Action<object> finish, params object[] subitems)
		{
			// An explicit type wins; the id is used to find the type only when t is null, and the
			// base GetTypeFromId returns null, so that path throws unless a subclass resolves ids.
			if (t == null && typeid == null)
				throw new ArgumentException("typeid must be set to some value if the t's parameter value is null", "typeid");
			t = t != null ? t : GetTypeFromId(typeid);

			if (t == null)
				throw new ArgumentException("it is not possible to determine proper type for the given arguments", "typeid");

			// With an id the type needs a constructor taking that string; without one it needs a
			// parameterless constructor.
			var result = typeid == null ?
				Activator.CreateInstance(t) :
				Activator.CreateInstance(t, typeid);

			// oncreated sees the bare instance before any property or child is applied; finish
			// sees it after all of them.
			if (oncreated != null)
				oncreated(result);

			ProcessSubitems(result, oncreated, finish, subitems);

			if (finish != null)
				finish(result);
			return result;
		}

		public object Create(string typeid, params object[] subitems)
		{
			// The type always comes from the id here, and no callbacks run.
			var result = Activator.CreateInstance(GetTypeFromId(typeid), typeid);
			ProcessSubitems(result, null, null, subitems);
			return result;
		}

		/// <summary>
		/// Instantiates a new instance of an object based on its prototype.
		/// </summary>
		/// <param name="template">FactoryPrototype to be instantiated. FactoryPrototype is a template used as an input to the factory.</param>
		/// <returns>instantiated object</returns>
		public object Create(FactoryPrototype template, Action<object> oncreated = null, Action<object> finish = null)
		{
			// Values come before created subprototypes, so properties are set before children are
			// added; the children are built before the parent instance exists.
			var subitems = template.Values.Cast<object>().Concat(
							from x in template.Subitems select Create(x, oncreated, finish)).ToArray();

			return Create(template.ItemTypeId, template.ItemId, oncreated, finish, subitems);
		}

		public void DeepInto(object source, object target)
		{
			// Only copyable, non-readonly, non-default properties defined for source are copied;
			// ICloneable values are cloned, others are shared by reference.
			foreach (var item in DefinitionManager.Current.Properties
				.Where(x => x.IsCopyable && !x.IsReadonly && x.IsDefinedFor(source) && !x.HasDefaultValue(source))
				.Select(x => new { property = x, value = x.Get(source) }))
				item.property.Set(target, item.value is ICloneable ? ((ICloneable)item.value).Clone() : item.value);
		}

		public T DeepCopy<T>( T source, Func<T, T> constructor, Func<T, IList<object>> children, bool checkSupportsCopy = false)
		{
			T target = constructor(source);
			// children(target) is the list the copies are appended to, so constructor must return
			// a target whose list can be added to.
			var queue = children(target);
			var sourceChildren = children(source);

			DeepInto(source, target);

			foreach( object child in sourceChildren)
			{
				// determine whether we can copy the child
				if( checkSupportsCopy && ! Definitions.BaseProperties.SupportsCopyProperty.Get(child))
					continue;

				if( child is T)
					queue.Add(DeepCopy<T>((T)child, constructor, children, checkSupportsCopy));
				else
					queue.Add(child);
			}

			return target;
		}

		/// <summary>
		/// Node overload: children come from Children, and without a constructor T needs a
		/// parameterless constructor.
		/// </summary>
		public T DeepCopy<T>( T source, Func<T, T> constructor = null, bool checkSupportsCopy = false) where T : Node
		{
			T target = constructor != null ? constructor(source) : Activator.CreateInstance<T>();

			DeepInto(source, target);

			foreach (object child in source.Children)
			{
				// determine whether we can copy the child
				if( checkSupportsCopy && ! Definitions.BaseProperties.SupportsCopyProperty.Get(child))
					continue;

				var childTyped = child as T;
				if( childTyped != null)
					target.Children.Add(DeepCopy(childTyped, constructor, checkSupportsCopy));
				else
					target.Children.Add(child);
			}

			return target;
		}

		/// <summary>
		/// The base class maps no id to a type; subclasses override this to resolve ids.
		/// </summary>
		protected internal virtual Type GetTypeFromId(string id)
		{
			return null;
		}
	}
}
