/*
 * Reads and writes an HMI graphic template together with its pages, image resource records and
 * template records, all under one XML namespace. ReadFrom fills the three public lists from the
 * reader; when the instance was built around a template, it then moves the pages into that
 * template, reads the template's own properties and resolves its images against the resource
 * records. WriteTo goes the other way: template properties first, then the pages, then resource
 * records gathered from the pages' gadgets plus any page background images not already covered.
 * With the parameterless constructor Template stays null, so reading only fills the lists and
 * writing skips the template properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    [SerializationGuid("4107D4E5-AA29-4E6A-B7B3-9D4030D68639")]
    public class HmiGraphicTemplateSerializer : IRalrovoSerializable
    {
        /// <summary>
        /// Every list is read and written under this namespace, so ReadFrom and WriteTo must keep
        /// using the same value to find each other's data.
        /// </summary>
        private const string ProjectNamespace = "http://dev.example/shark-ide-2";

        public readonly HmiGraphicTemplate Template;
        public readonly List<IRalrovoSerializable> Objects = new List<IRalrovoSerializable>();
        public readonly List<HmiResourceInfo> Resources = new List<HmiResourceInfo>();
        public readonly List<HmiTemplateInfo> TemplateInformations = new List<HmiTemplateInfo>();

        public HmiGraphicTemplateSerializer(HmiGraphicTemplate template)
        {
            Template = template;
        }

        public HmiGraphicTemplateSerializer()
        {
        }

        public string DefaultName
        {
            get { return "hmiGraphicTemplate"; }
        }

        public void ReadFrom(IReader reader)
        {
            // Both page lists are read: "pages" holds only GraphicEditorPage, while
            // "templatePages" is abstract and can carry any page subtype.
            var pages = reader.ReadListOfObjects<GraphicEditorPage>(ProjectNamespace, "pages");
            var templatePages = reader.ReadListOfAbstractObjects(ProjectNamespace, "templatePages");

            // The abstract list wins whenever it has entries; only when it is missing or empty
            // does the typed list fill Objects.
            if (templatePages != null && templatePages.Count > 0)
                Objects.AddRange(templatePages.OfType<GraphicEditorPageBase>());
            else
                Objects.AddRange(pages);

            Resources.AddRange(reader.ReadListOfObjects<HmiResourceInfo>(ProjectNamespace, "resourceInfo"));
            TemplateInformations.AddRange(reader.ReadListOfObjects<HmiTemplateInfo>(ProjectNamespace, "templateInfo"));

            // Template is null after the parameterless constructor, and then the read data stays
            // only in the public lists.
            if (Template != null)
            {
                Template.EditorPages.AddRange(Objects.OfType<GraphicEditorPageBase>());
                PropertySerializer.ReadProperties(reader, Template);

                // Images are resolved only when at least one resource record was read.
                if (Resources.Count > 0)
                {
                    Template.ResolveImages(Resources);
                }
            }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void WriteTo(IWriter writer)
        {
            if (Template != null)
            {
                PropertySerializer.WriteProperties(writer, Template);
            }

            // The same pages go out twice, once as the typed list (GraphicEditorPage only) and
            // once as the abstract list (every page), matching the preference in ReadFrom.
            var pages = Objects.OfType<GraphicEditorPageBase>().ToList();
            var gadgets = pages.OfType<GraphicEditorPage>().SelectMany(page => page.Gadgets).OfType<GadgetBase>().ToList();
            writer.WriteListOfObjects<GraphicEditorPage>(ProjectNamespace, "pages", pages.OfType<GraphicEditorPage>());
            writer.WriteListOfAbstractObjects<GraphicEditorPageBase>(ProjectNamespace, "templatePages", pages);
            var resources = HmiResourcesManager.Current.ExtractResourceInfo(gadgets).ToList();

            foreach (var page in pages)
            {
                var backgroundImage = GraphicEditorPageProperties.BackgroundImageSourceProperty.Get(page);
                // A background image is skipped when it is unset, unresolved or its ItemId already
                // matches a record's ResourceGuid, so a shared image is added once; TryCreate
                // failing also skips it.
                if (backgroundImage == null || !backgroundImage.IsResolved || resources.Any(info => info.ResourceGuid == backgroundImage.ItemId)) continue;
                HmiResourceInfo info;
                if (HmiResourceInfo.TryCreate(backgroundImage.Element, out info))
                    resources.Add(info);
            }

            // Empty lists are not written at all.
            if (resources.Count > 0) writer.WriteListOfObjects(ProjectNamespace, "resourceInfo", resources);
            if (TemplateInformations.Count > 0) writer.WriteListOfObjects(ProjectNamespace, "templateInfo", TemplateInformations);
        }
    }
}
