/*
 * Finds, for a target object and a key, the handler that maps the target to the objects an
 * advanced temporary property reads and writes. The single instance is created on first use and
 * composed by the application container, which fills the imported handler list. The first lookup
 * then indexes each handler by key and target type, and by key, target type and type id. Lookups
 * try the type-id index for ITypedById targets, then walk the target's type and its base types,
 * and otherwise fall back to DefaultHandler.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public class AdvancedTemporaryPropertyManager
    {
        #region Current

        /// <summary>
        /// Lazy defers creation until Current is first read and creates only one instance.
        /// </summary>
        static readonly Lazy<AdvancedTemporaryPropertyManager> m_Current = new Lazy<AdvancedTemporaryPropertyManager>(() => new AdvancedTemporaryPropertyManager());
        public static AdvancedTemporaryPropertyManager Current
        {
            get { return m_Current.Value; }
        }

        #endregion

        #region Import
        /// <summary>
        /// Filled by ComposeParts in the constructor; each entry's metadata carries parallel arrays
        /// of target types, type ids and keys.
        /// </summary>
        [ImportMany]
        Lazy<IPropertyTargetHandler, IPropertyTargetHandlerMetadata>[] m_ImportedHandlers;

        /// <summary>
        /// Key, then exact target type, to handler; built only from registrations without a type
        /// id.
        /// </summary>
        Dictionary<string, Dictionary<Type, IPropertyTargetHandler>> m_HandlersForType;
        /// <summary>
        /// Key, then target type, then type id, to handler; built only from registrations that
        /// carry a type id.
        /// </summary>
        Dictionary<string, Dictionary<Type, Dictionary<string, IPropertyTargetHandler>>> m_HandlersForTypeId;

        public Dictionary<string, Dictionary<Type, IPropertyTargetHandler>> HandlersForType
        {
            get
            {
                LoadHandlersIfNeeded();
                return m_HandlersForType;
            }
        }

        public Dictionary<string, Dictionary<Type, Dictionary<string, IPropertyTargetHandler>>> HandlersForTypeId
        {
            get
            {
                LoadHandlersIfNeeded();
                return m_HandlersForTypeId;
            }
        }

        /// <summary>
        /// Built with identity functions for both mappings; returned for a null target, an empty
        /// key or when no registration matches.
        /// </summary>
        public IPropertyTargetHandler DefaultHandler = new GenericPropertyTargetHandler<Object>(obj => obj, obj => obj);

        AdvancedTemporaryPropertyManager()
        {
            GlobalContext.Container.ComposeParts(this);
        }

        /// <summary>
        /// Builds both indexes once, under a static lock, on first access to either property.
        /// Registration i uses Keys[i], TargetTypes[i] and TargetTypeIds[i]. A later registration
        /// for the same slot overwrites an earlier one, and reading Value creates each handler.
        /// </summary>
        void LoadHandlersIfNeeded()
        {
            lock (loadLocker)
            {
                if (m_HandlersForType == null)
                {
                    m_HandlersForType = new Dictionary<string, Dictionary<Type, IPropertyTargetHandler>>();
                    m_HandlersForTypeId = new Dictionary<string, Dictionary<Type, Dictionary<string, IPropertyTargetHandler>>>();

                    foreach (var lazyHandler in m_ImportedHandlers)
                    {
                        for (int i = 0; i < lazyHandler.Metadata.TargetTypes.Length; i++)
                        {
                            if (lazyHandler.Metadata.TargetTypeIds[i] == null)
                            {
                                m_HandlersForType.GetCreate(lazyHandler.Metadata.Keys[i], () => new Dictionary<Type, IPropertyTargetHandler>())[lazyHandler.Metadata.TargetTypes[i]] = lazyHandler.Value;
                            }
                            else
                            {
                                m_HandlersForTypeId.GetCreate(lazyHandler.Metadata.Keys[i], () => new Dictionary<Type, Dictionary<string, IPropertyTargetHandler>>()).GetCreate(lazyHandler.Metadata.TargetTypes[i], () => new Dictionary<string, IPropertyTargetHandler>())[lazyHandler.Metadata.TargetTypeIds[i]] = lazyHandler.Value;
                            }
                        }
                    }
                }

            }
        }

        static object loadLocker = new object();

        #endregion

        #region Methods

        /// <summary>
        /// Example: with a handler registered for Base under key K and no type ids, a Derived
        /// target misses on Derived and then matches on Base. The type-id path consults only the
        /// table for the target's exact runtime type.
        /// </summary>
        public IPropertyTargetHandler GetPropertyTargetHandler(object target, string key)
        {

            if ((target == null) || (string.IsNullOrEmpty(key)))
            {
                return DefaultHandler;
            }

            IPropertyTargetHandler tmp;

            Type type = target.GetType();

            //try get handler with type Id support.
            Dictionary<Type, IPropertyTargetHandler> dictForType;
            Dictionary<Type, Dictionary<string, IPropertyTargetHandler>> dictForTypeAndId;
            Dictionary<string, IPropertyTargetHandler> dictForId;
            if ((target is ITypedById) && (HandlersForTypeId.TryGetValue(key, out dictForTypeAndId)) && (dictForTypeAndId.TryGetValue(type, out dictForId)))
            {
                while (type != null)
                {
                    if (dictForId.TryGetValue((target as ITypedById).TypeId, out tmp))
                    {
                        return tmp;
                    }

                    type = type.BaseType;
                }
            }
            //id lookup failed, do a simpler lookup
            type = target.GetType();

            if (HandlersForType.TryGetValue(key, out dictForType))
            {
                while (type != null)
                {
                    if (dictForType.TryGetValue(type, out tmp))
                    {
                        return tmp;
                    }
                    type = type.BaseType;
                }
            }

            return DefaultHandler;
        }

        #endregion
    }

}
