/*
 * Builds the default HMI graphic state mappings for the alarm point type on top of
 * AlarmPointTypeDescriptor. Both public overloads get the base type's default state mappings, from
 * a Type or an IIdentifier, and pass them to one shared builder. The builder marks every mapping
 * as not value-editable. When a resources folder is given, it also attaches a default image chosen
 * by the mapping's integer state value.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
    public class AlarmPointHmiGraphicStateMappingsDescriptor : AlarmPointTypeDescriptor, IStTypeHmiGraphicStateMappingsDescriptor
    {
        /// <summary>
        /// The keys are alarm state values and the values are default image resources. The
        /// initialiser lists key 4 before key 3, which has no effect on dictionary lookup.
        /// </summary>
        private static Dictionary<int, HmiDefaultImageResource> m_AlarmStateImageResourceDictionary = new Dictionary<int, HmiDefaultImageResource>
        {
            {0, ImageResources.NormalStateImage},
            {1, ImageResources.ActiveStateImage},
            {2, ImageResources.ActiveAcknowledgedStateImage},
            {4, ImageResources.MemoryStateImage},
            {3, ImageResources.MemoryAcknowledgedStateImage},
        };

        public HmiGraphicStateMappings GetDefaultHmiGraphicStateMappings(Type type, Item resourcesFolder)
        {
            return GetDefaultHmiGraphicStateMappingsImpl(GetDefaultStateMappings(type), resourcesFolder);
        }

        public HmiGraphicStateMappings GetDefaultHmiGraphicStateMappings(IIdentifier typeName, Item resourcesFolder)
        {
            return GetDefaultHmiGraphicStateMappingsImpl(GetDefaultStateMappings(typeName), resourcesFolder);
        }

        /// <summary>
        /// With no folder, the result carries no images at all. With a folder, each mapping is
        /// looked up by (int)mapping.Value. For example, a value of 2 gets
        /// ActiveAcknowledgedStateImage, while a value of 5 has no key and gets a null ImageSource.
        /// Both branches return StateMappingType.Value.
        /// </summary>
        private HmiGraphicStateMappings GetDefaultHmiGraphicStateMappingsImpl(IEnumerable<IStateMapping> mappings, Item resourcesFolder)
        {
            if (resourcesFolder == null)
            {
                var result = mappings.Select(mapping => new HmiGraphicStateMapping(mapping) { IsValueEditable = false }).ToArray();

                return new HmiGraphicStateMappings(StateMappingType.Value, result);
            }
            else
            {
                // Called on the folder before any default image item is fetched or created in it.
                resourcesFolder.GetRef();

                // ToArray runs the projection right away, so GetCreateDefaultImageItem is called
                // once for each mapping whose value has a matching key, during this call.
                var result = mappings.Select(mapping =>
                {
                    if (m_AlarmStateImageResourceDictionary.TryGetValue((int)mapping.Value, out HmiDefaultImageResource resource))
                    {
                        return new HmiGraphicStateMapping(mapping)
                        {
                            IsValueEditable = false,
                            ImageSource = HmiResourcesManager.Current.GetCreateDefaultImageItem(resource, resourcesFolder)
                        };
                    }
                    else
                    {
                        return new HmiGraphicStateMapping(mapping)
                        {
                            IsValueEditable = false,
                            ImageSource = null
                        };
                    }
                }).ToArray();

                return new HmiGraphicStateMappings(StateMappingType.Value, result);
            }
        }
    }
}
