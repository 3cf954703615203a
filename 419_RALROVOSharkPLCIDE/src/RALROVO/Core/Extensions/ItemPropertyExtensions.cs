using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.ApplicationModel;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// Extension helpers to test item type ids, walk the item tree and read or write item
    /// properties.
    /// </summary>
    public static class ItemPropertyExtensions
    {
        /// <summary>
        /// Returns true if the model item has a certain type id
        /// </summary>
        /// <param name="o"></param>
        /// <param name="typeid"></param>
        /// <returns></returns>
        public static Boolean IsItem(this SharkPLC.IDE.Definitions.SolutionModel.ItemReference o, string typeid)
        {
            // An unresolved reference is never reported as matching, whatever its type id would
            // be.
            return o.IsResolved && IsItem(o.Element, typeid);
        }

        /// <summary>
        /// Returns true if the object is a specific model item
        /// </summary>
        /// <param name="o"></param>
        /// <param name="typeid"></param>
        /// <returns></returns>
        public static Boolean IsItem<T>(this T o, string typeid)
        {
            // Objects that do not implement ITypedById, including null, never match; type ids are
            // compared with exact, case-sensitive string equality.
            var ti = o as ITypedById;
            return (ti != null && ti.TypeId == typeid);
        }


        /// <summary>
        /// Returns true if the model item has a certain type id
        /// </summary>
        /// <param name="o"></param>
        /// <param name="typeid"></param>
        /// <returns></returns>
        public static Boolean IsAnyItemOf(this SharkPLC.IDE.Definitions.SolutionModel.ItemReference o, string typeid1, string typeid2)
        {
            // Unresolved references never match, so false does not prove the item is of another
            // type.
            return o.IsResolved && IsAnyItemOf(o.Element, typeid1, typeid2);
        }

        /// <summary>
        /// Returns true if the model item has a certain type id
        /// </summary>
        /// <param name="o"></param>
        /// <param name="typeid1"></param>
        /// <param name="typeid2"></param>
        /// <param name="typeid3"></param>
        /// <returns></returns>
        public static Boolean IsAnyItemOf(this SharkPLC.IDE.Definitions.SolutionModel.ItemReference o, string typeid1, string typeid2, string typeid3)
        {
            // As with the two-id form, an unresolved reference gives false.
            return o.IsResolved && IsAnyItemOf(o.Element, typeid1, typeid2, typeid3);
        }

        /// <summary>
        /// Returns true if the model item has a certain type id
        /// </summary>
        /// <param name="o"></param>
        /// <param name="typeid"></param>
        /// <returns></returns>
        public static Boolean IsAnyItemOf(this SharkPLC.IDE.Definitions.SolutionModel.ItemReference o, params string[] typeid)
        {
            // An empty typeid array gives false even for a resolved item.
            return o.IsResolved && IsAnyItemOf(o.Element, typeid);
        }

        /// <summary>
        /// Returns true if the object is a specific model item
        /// </summary>
        /// <param name="o"></param>
        /// <param name="typeid"></param>
        /// <returns></returns>
        public static Boolean IsAnyItemOf<T>(this T o, string typeid1, string typeid2)
        {
            var ti = o as ITypedById;
            // True if the type id equals either value; null or untyped objects give false.
            return (ti != null && (ti.TypeId == typeid1 || ti.TypeId == typeid2));
        }

        /// <summary>
        /// Returns true if the object is a specific model item
        /// </summary>
        /// <param name="o"></param>
        /// <param name="typeid"></param>
        /// <returns></returns>
        public static Boolean IsAnyItemOf<T>(this T o, string typeid1, string typeid2, string typeid3)
        {
            var ti = o as ITypedById;
            // True if the type id equals any of the three values.
            return (ti != null && (ti.TypeId == typeid1 || ti.TypeId == typeid2 || ti.TypeId == typeid3));
        }

        /// <summary>
        /// Returns true if the object is a specific model item
        /// </summary>
        /// <param name="o"></param>
        /// <param name="typeid"></param>
        /// <returns></returns>
        public static Boolean IsAnyItemOf<T>(this T o, params string[] typeid)
        {
            var ti = o as ITypedById;
            // Contains throws when the typeid array itself is null.
            return (ti != null && typeid.Contains(ti.TypeId));
        }

        /// <summary>
        /// Narrows down an enumeration to the specific item
        /// </summary>
        /// <param name="o"></param>
        /// <param name="typeid"></param>
        /// <returns></returns>
        public static IEnumerable<SharkPLC.IDE.Definitions.SolutionModel.ItemReference> WhereIsItem(this IEnumerable<SharkPLC.IDE.Definitions.SolutionModel.ItemReference> o, string typeid)
        {
            // Filters lazily, so items are tested when the result is enumerated, not when this is
            // called.
            return o.Where(x => x.IsItem(typeid));
        }

        /// <summary>
        /// Narrows down an enumeration to the specific item
        /// </summary>
        /// <param name="o"></param>
        /// <param name="typeid"></param>
        /// <returns></returns>
        public static IEnumerable<T> WhereIsItem<T>(this IEnumerable<T> o, string typeid)
        {
            // Elements that are not ITypedById are dropped rather than throwing.
            return o.Where(x => x.IsItem(typeid));
        }

        /// <summary>
        /// Narrows down an enumeration to the specific item
        /// </summary>
        /// <param name="o"></param>
        /// <param name="typeid"></param>
        /// <returns></returns>
        public static IEnumerable<SharkPLC.IDE.Definitions.SolutionModel.ItemReference> WhereIsAnyItemOf(this IEnumerable<SharkPLC.IDE.Definitions.SolutionModel.ItemReference> o, string typeid1, string typeid2)
        {
            // Calls IsItem twice per element, so each reference's IsResolved is read once per id.
            return o.Where(x => x.IsItem(typeid1) || x.IsItem(typeid2));
        }

        /// <summary>
        /// Narrows down an enumeration to the specific item
        /// </summary>
        /// <param name="o"></param>
        /// <param name="typeid"></param>
        /// <returns></returns>
        public static IEnumerable<T> WhereIsAnyItemOf<T>(this IEnumerable<T> o, string typeid1, string typeid2)
        {
            // Same two-id filter for any element type.
            return o.Where(x => x.IsItem(typeid1) || x.IsItem(typeid2));
        }

        /// <summary>
        /// Returns the parents with a specific item type
        /// </summary>
        /// <param name="typeid"></param>
        /// <returns></returns>
        public static IEnumerable<Item> Parents(this Item o, string typeid)
        {
            // The cast to Item throws during enumeration if a matching parent is typed by id but
            // is not an Item.
            return o.Parents().WhereIsItem(typeid).Cast<Item>();
        }

        /// <summary>
        /// Returns the item and its parents with a specific item type
        /// </summary>
        /// <param name="typeid"></param>
        /// <returns></returns>
        public static IEnumerable<Item> ParentsAndSelf(this Item o, string typeid)
        {
            // Includes the item itself, so it is yielded first when its own type matches.
            return o.ParentsAndSelf().WhereIsItem(typeid).Cast<Item>();
        }

        /// <summary>
        /// Returns the closest parent with a specific item type
        /// </summary>
        /// <param name="typeid"></param>
        /// <returns></returns>
        public static Item ParentsFirstOrDefault(this Item o, string typeid)
        {
            // Picks the first matching ancestor in the order Parents yields them; null when none
            // match.
            return o.Parents(typeid).FirstOrDefault();
        }

        /// <summary>
        /// Returns the closest parent with a specific item type
        /// </summary>
        /// <param name="typeid"></param>
        /// <returns></returns>
        public static Item ParentsAndSelfFirstOrDefault(this Item o, string typeid)
        {
            // Returns the item itself when it already has the type id.
            return o.ParentsAndSelf(typeid).FirstOrDefault();
        }


        /// <summary>
        /// Returns the properties from the item
        /// </summary>
        /// <param name="target"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static T Get<T>(this Object target, PropertyDefinitionBase<T> prop)
        {
            // Passes straight to the property definition; behaviour on a null target is up to that
            // definition.
            return prop.Get(target);
        }

        /// <summary>
        /// Returns the properties from the item
        /// </summary>
        /// <param name="target"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static T GetSafe<T>(this Object target, PropertyDefinitionBase<T> prop)
        {
            // A null target gives the property's default value without calling Get.
            return target != null ? prop.Get(target) : prop.DefaultValue;
        }

        /// <summary>
        /// Returns the properties from the item
        /// </summary>
        /// <param name="target"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static T GetSafe<T>(this Object target, PropertyDefinitionBase<T> prop, T defaultValue)
        {
            // A null target gives the caller's default; a non-null target still returns the stored
            // value even when it equals the property default.
            return target != null ? prop.Get(target) : defaultValue;
        }


        /// <summary>
        /// Sets the properties from the item
        /// </summary>
        /// <param name="target"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static void Set<T>(this Object target, PropertyDefinitionBase<T> prop, T value)
        {
            // No null check; the property definition decides what happens on a null target.
            prop.Set(target, value);
        }


        /// <summary>
        /// Returns the ID
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static Guid GetId(this Object target)
        {
            return ItemProperties.IdProperty.Get(target);
        }

        /// <summary>
        /// Returns the Context
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static IDocumentContext GetContext(this Object target)
        {
            return ItemProperties.DocumentContext.Get(target);
        }


        /// <summary>
        /// Returns the name
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static string GetName(this SharkPLC.IDE.Definitions.SolutionModel.ItemReference target)
        {
            if (target == null)
                return String.Empty;
            if (target.IsResolved)
                return ItemProperties.NameProperty.Get(target.Element);
            // An unresolved reference falls back to its item id as text, so callers always get a
            // non-null display string.
            return target.ItemId.ToString();
        }

        /// <summary>
        /// Returns the name
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static string GetName(this Object target)
        {
            // A null target gives an empty string, not null.
            if (target == null)
                return String.Empty;
            // Sends item references to the reference overload so an unresolved reference is not
            // read as a plain object.
            if (target is SharkPLC.IDE.Definitions.SolutionModel.ItemReference)
                return GetName((SharkPLC.IDE.Definitions.SolutionModel.ItemReference)target);
            return ItemProperties.NameProperty.Get(target);
        }

        /// <summary>
        /// Sets the name on the object
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static void SetName(this Object target, string name)
        {
            ItemProperties.NameProperty.Set(target, name);
        }

        /// <summary>
        /// Returns the display name of the item
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static string GetDisplayName(this Item target)
        {
            return MetadataProperties.DisplayName.Get(target);
        }

        /// <summary>
        /// Returns the prototype ID for the device
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static String GetPrototypeId(this Item target)
        {
            return DevicePrototypeProperties.PrototypeIdProperty.Get(target);
        }

        /// <summary>
        /// Returns the document associated to these items
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static IDocument GetDocument(this Item target)
        {
            return ItemProperties.DocumentProperty.Get(target);
        }

        /// <summary>
        /// Gets the document for the item
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static IDocument GetDocument(this Object target)
        {
            // Objects that are not an Item give null without touching the property.
            return target is Item ? GetDocument((Item)target) : null;
        }

        /// <summary>
        /// Compatibility with older stuff
        /// </summary>
        /// <param name="target"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static PropertyDictionary GetConfigurationBackstore(this Item target)
        {
            return ItemProperties.ConfigurationBackstore.Get(target);
        }

        /// <summary>
        /// Gets the not removable flag for the item
        /// </summary>
        /// <param name="target"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static Boolean GetNotRemovable(this Item target)
        {
            return ItemProperties.NotRemovableProperty.Get(target);
        }

        /// <summary>
        /// Gets the note for the item
        /// </summary>
        /// <param name="target"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static String GetNote(this Item target)
        {
            return ItemProperties.NoteProperty.Get(target);
        }

        /// <summary>
        /// Sets the note
        /// </summary>
        /// <param name="target"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static void SetNote(this Item target, String name)
        {
            ItemProperties.NoteProperty.Set(target, name);
        }

        /// <summary>
        /// Gets the active configuration flag for the target
        /// </summary>
        /// <param name="target"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static Boolean GetIsActiveConfiguration(this Item target)
        {
            return ItemProperties.IsActiveConfigurationProperty.Get(target);
        }

        /// <summary>
        /// Sets the active configuration flag for the target
        /// </summary>
        /// <param name="target"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static void SetIsActiveConfiguration(this Item target, Boolean state)
        {
            ItemProperties.IsActiveConfigurationProperty.Set(target, state);
        }

        /// <summary>
        /// Gets the active configuration root flag
        /// </summary>
        /// <param name="target"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static Boolean GetIsActiveConfigurationRoot(this Item target)
        {
            return ItemProperties.IsActiveConfigurationRootProperty.Get(target);
        }

        /// <summary>
        /// Sets the active configuration root flag
        /// </summary>
        /// <param name="target"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static void SetIsActiveConfigurationRoot(this Item target, Boolean state)
        {
            ItemProperties.IsActiveConfigurationRootProperty.Set(target, state);
        }

        /// <summary>
        /// Gets the code unit name if the item is a code unit
        /// </summary>
        /// <param name="target"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static string GetCodeUnitFullNameEscaped(this Item item)
        {
            // Anything that is not a code unit gives an empty string rather than a null or a
            // lookup.
            return (item.IsItem("codeunit")) ? item.Get(CodeUnitProperties.DeclarationFullNameEscapedProperty) : string.Empty;
        }

        public static IIdentifier GetCodeUnitFullNameAsIdentifier(this Item item)
        {
            // The escaped full name is parsed back into a name, so an empty or unparsable stored
            // name is up to ParseName; non-code units give the empty identifier.
            return item.IsItem("codeunit") 
                ? RALROVO.SharkPLC.Compiler.Compiler.ParseName(item.GetCodeUnitFullNameEscaped()).AsIdentifier(false) 
                : CanonicalIdentifier.Empty;
        }

        /// <summary>
        /// Finds the attribute data point for a role, searched under a channel or under the device
        /// that owns a group; any other item type, or no match, gives null.
        /// </summary>
        public static Item GetAttributeDataPoint(this Item item, DataPointAttributeRole role)
        {
            if (item.IsItem("channel"))
            {
                // Takes the first child whose device role is Attribute; if that child is not an
                // Item the as-cast gives null and the search stops.
                var deviceDataPointFolder = item.Children.FirstOrDefault(x => x.Get(DeviceProperties.DeviceRoleProperty) == DeviceRole.Attribute) as Item;
                if (deviceDataPointFolder != null)
                    return (Item)deviceDataPointFolder.Children.WhereIsItem("datapoint").FirstOrDefault(x => x.Get(DataPointProperties.RoleProperty) == DataPointRole.Attribute && x.Get(DataPointProperties.AttributeRoleProperty) == role);
            }
            else if (item.IsItem("group"))
            {
                // Group data points sit on the closest ancestor device, not under the group
                // itself.
                var parentDev = item.ParentsFirstOrDefault("device");
                // Matching is by the data point's group reference target being this very item
                // instance, not by id or name.
                if (parentDev != null)
                    return (Item)parentDev.Children.WhereIsItem("datapoint").FirstOrDefault(x => x.Get(DataPointProperties.GroupReferenceProperty).Target == item && x.Get(DataPointProperties.RoleProperty) == DataPointRole.Attribute && x.Get(DataPointProperties.AttributeRoleProperty) == role);
            }
            return null;
        }
    }
}
