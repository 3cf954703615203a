using System;
using System.IO;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// The document of a gadget styles item ("hmi_graphic_gadget_styles", or the built-in
    /// "hmi_default_graphic_gadget_styles" read from the module's resource): one
    /// <see cref="GadgetStyle"/> per gadget type ("Styles" list of "Style" elements, as the
    /// stretch fix reads the file), whose values the gadgets take as their style defaults.
    /// Written from its callers (the class never came), in the pattern of the graphic template.
    /// </summary>
    public class GadgetStyles : PropertyChangedNotifierBase, IPersistentDocument, IDocumentContextAware, IExposedChangedNotificationMethod
    {
        private const string XML_NAMESPACE = "http://dev.example/shark-ide-2";

        private readonly WeakReference<Item> m_ParentItem;
        private readonly IDocumentContext m_Context = new SolutionDocumentContext();
        private readonly ObservableCollectionImpl<GadgetStyle> m_Styles = new ObservableCollectionImpl<GadgetStyle>();

        public GadgetStyles(Item parentItem)
        {
            m_ParentItem = new WeakReference<Item>(parentItem);
        }

        public Item ParentItem
        {
            get => m_ParentItem.TryGetTarget(out var item) ? item : null;
            // a restored set is rebound to the item created for it (HmiGraphicEditorConfiguration)
            set => m_ParentItem.SetTarget(value);
        }

        /// <summary>The styles, one per gadget type.</summary>
        public IObservableList<GadgetStyle> Styles => m_Styles;

        public IDocumentContext Context => m_Context;

        /// <summary>The value the style of the gadget's type gives the property, if it gives one.</summary>
        public bool TryGetStyleValueUncasted(PropertyDefinitionBase property, GadgetBase gadget, out object value)
        {
            value = null;
            var style = m_Styles.FirstOrDefault(s => string.Equals(s.GadgetType, gadget?.TypeId, StringComparison.InvariantCultureIgnoreCase));
            return style != null && style.TryGetValue(property, out value) && value != PropertyDefinitionBase.UnsetValue;
        }

        public bool TryGetStyleValue<T>(PropertyDefinitionBase property, GadgetBase gadget, out T value)
        {
            value = default(T);
            if (!TryGetStyleValueUncasted(property, gadget, out var uncasted) || !(uncasted is T typed))
                return false;
            value = typed;
            return true;
        }

        #region IPersistentDocument

        public void LoadFrom(Stream documentData)
        {
            var serializer = new RalrovoXmlSerializer(documentData);
            serializer.ReadRoot<StylesRoot>(XML_NAMESPACE, "GadgetStyles", this);
        }

        public void StoreTo(Stream documentData)
        {
            var serializer = new RalrovoXmlSerializer(documentData);
            serializer.WriteRoot(XML_NAMESPACE, "GadgetStyles", new StylesRoot(this));
        }

        #endregion

        /// <summary>The file's root: the styles list, read into (and written from) the document.</summary>
        private sealed class StylesRoot : IRalrovoSerializable
        {
            private readonly GadgetStyles m_Owner;

            public StylesRoot(GadgetStyles owner)
            {
                m_Owner = owner;
            }

            public string DefaultName => "GadgetStyles";

            public Guid TypeId => Guid.Empty;

            public void ReadFrom(IReader reader)
            {
                m_Owner.m_Styles.Clear();
                m_Owner.m_Styles.AddRange(reader.ReadListOfObjects<GadgetStyle>(XML_NAMESPACE, "Styles", m_Owner));
            }

            public void WriteTo(IWriter writer)
            {
                writer.WriteListOfObjects(XML_NAMESPACE, "Styles", m_Owner.m_Styles);
            }
        }

        void IExposedChangedNotificationMethod.RaisePropertyChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }
    }
}
