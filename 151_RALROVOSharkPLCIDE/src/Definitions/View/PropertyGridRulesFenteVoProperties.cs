/*
 * Builds property-grid definitions that read and write FenteVo metadata on a VariableModel. Two
 * factory methods create per-server definitions and cache them in a static dictionary, and the
 * static fields cover single-valued metadata. Server inclusion and assigned device share two
 * index-aligned arrays in the metadata. The inclusion setter grows or shrinks both arrays, while
 * the device getter and setter find their slot through the inclusion array. Getters read through
 * GetMetadata and fall back to a default when it is not a Metadata, and setters go through
 * GetMetadataWritable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using RALROVO.ApplicationModel.Controls.Document;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.FormattedText;
using RALROVO.FenteVo.UnitConfiguration;
using RALROVO.Core.Extensions;
using RALROVO.Core.Nt;
using RALROVO.Core.XMLExtensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw.CanLink;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.Solution;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.ViewModel.TaskParameter;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    /// <summary>
    /// Grid property definitions that expose the FenteVo metadata of a VariableModel; each getter
    /// falls back to a default when the variable has no metadata, and each setter writes through
    /// the writable metadata.
    /// </summary>
    public static class PropertyGridRulesFenteVoProperties
    {     
        /// <summary>
        /// Definitions are added on the first request for a key and never removed here, so later
        /// calls with the same ItemId return the same instance.
        /// </summary>
        private static readonly Dictionary<string, PropertyDefinitionBase> m_Dictionary = new Dictionary<string, PropertyDefinitionBase>();

        public static PropertyDefinitionBase GetFenteVoServerInclusion(ItemReference iref)
        {
            // The key combines a fixed prefix with the ItemId only, so references with equal
            // ItemId share one definition. The key is also the name passed to
            // RaisePropertyChanged.
            var key = "IncludePlcInFenteVoServer.Temporary" + iref.ItemId.ToString();

            PropertyDefinitionBase result;

            if (m_Dictionary.TryGetValue(key, out result) == false)
            {
                // The getter is true only when iref is found in the inclusion array. It is false
                // when the variable has no Metadata.
                m_Dictionary[key] = result =
                    new TemporaryPropertyDefinition<bool, VariableModel>(
                        key,
                        x => x.GetRef().GetMetadata() is Metadata meta ? Array.IndexOf(MetadataPropertiesFenteVo.IncludePlcInFenteVoServer.Get(meta), iref) > -1 : false,
                        (x, value) =>
                            {
                                // IncludePlcInFenteVoServer and FenteVoAssignedDevice are parallel
                                // arrays: the device at index i belongs to the server at index i.
                                // Every add or remove must touch both arrays at the same position.
                                var metaW = x.GetRef().GetMetadataWritable();
                                var arr = MetadataPropertiesFenteVo.IncludePlcInFenteVoServer.Get(metaW);
                                // An idx of -1 means the server is not yet included. Both branches
                                // use this position, taken before the arrays change.
                                int idx = Array.IndexOf(arr, iref);

                                // Adding appends at the end, and only if iref is absent, so
                                // setting true twice adds nothing. Example: servers [A,B] with
                                // devices [dA,dB] become [A,B,C] and [dA,dB,empty].
                                if (value && idx == -1)
                                {
                                    arr = arr.Concat(new ItemReference[] { iref }).ToArray();
                                    MetadataPropertiesFenteVo.IncludePlcInFenteVoServer.Set(metaW, arr);

                                    var compAr = MetadataPropertiesFenteVo.FenteVoAssignedDevice.Get(metaW);
                                    // A default ItemReference fills the new device slot, so both
                                    // arrays keep equal length until a device is assigned through
                                    // GetFenteVoAssignedDevice.
                                    compAr = compAr.Concat(new ItemReference[] { new ItemReference() }).ToArray();
                                    MetadataPropertiesFenteVo.FenteVoAssignedDevice.Set(metaW, compAr);
                                }
                                else if (value == false && idx > -1)
                                {
                                    // Removal example: servers [A,B,C] with B at idx 1 become
                                    // [A,C]. Except drops every element equal to iref.
                                    arr = arr.Except(new ItemReference[] { iref }).ToArray();
                                    MetadataPropertiesFenteVo.IncludePlcInFenteVoServer.Set(metaW, arr);

                                    var compArr = MetadataPropertiesFenteVo.FenteVoAssignedDevice.Get(metaW);
                                    // The indexed Where overload drops the device at the same idx,
                                    // so [dA,dB,dC] becomes [dA,dC], keeping devices aligned with
                                    // servers.
                                    compArr = compArr.Where((val, i) => idx != i).ToArray();
                                    MetadataPropertiesFenteVo.FenteVoAssignedDevice.Set(metaW, compArr);
                                }

                                // The change is raised with the cached key even when neither
                                // branch ran, for example when setting true on an included server.
                                x.RaisePropertyChanged(key);
                            },
                        iref);
            }

            return result;
        }

        public static PropertyDefinitionBase GetFenteVoAssignedDevice(ItemReference iref)
        {
            // This uses its own prefix, so it never collides with the inclusion key for the same
            // ItemId.
            var key = "FenteVoAssignedDevice.Temporary" + iref.ItemId.ToString();

            PropertyDefinitionBase result;

            if (m_Dictionary.TryGetValue(key, out result) == false)
            {
                m_Dictionary[key] = result =
                    new TemporaryPropertyDefinition<ItemReference, VariableModel>(
                        key,
                        x =>
                            {
                                // The device is found by locating iref in the inclusion array and
                                // reading the device array at that index. Null results when
                                // metadata is missing, the server is not included, or the device
                                // array is too short.
                                if (x.GetRef().GetMetadata() is Metadata meta)
                                {
                                    var comArr = MetadataPropertiesFenteVo.IncludePlcInFenteVoServer.Get(meta);
                                    int idx = Array.IndexOf(comArr, iref);

                                    if (idx > -1)
                                    {
                                        var devArr = MetadataPropertiesFenteVo.FenteVoAssignedDevice.Get(meta);
                                        // This guards against a device array shorter than the
                                        // inclusion array, which would otherwise throw on
                                        // indexing.
                                        if (idx < devArr.Length)
                                        {
                                            return devArr[idx];
                                        }
                                    }
                                }
                                
                                return null;
                            },
                        (x, value) =>
                        {
                            // The setter follows the same lookup as the getter, but on the
                            // writable metadata.
                            var meta = x.GetRef().GetMetadataWritable();
                            var comArr = MetadataPropertiesFenteVo.IncludePlcInFenteVoServer.Get(meta);
                            int idx = Array.IndexOf(comArr, iref);

                            if (idx > -1)
                            {
                                var devArr = MetadataPropertiesFenteVo.FenteVoAssignedDevice.Get(meta);

                                if (idx < devArr.Length)
                                {
                                    // The device is written into slot idx of the array returned by
                                    // Get. If the server is not included or the slot is missing,
                                    // the value is silently dropped.
                                    devArr[idx] = value;
                                }
                            }
                        },
                        iref);
            }

            return result;
        }

        /// <summary>
        /// Unlike the factory results, these definitions have fixed names and are shared by all
        /// variables. The getter yields the enum default when the variable has no Metadata.
        /// </summary>
        public static readonly PropertyDefinitionBase<FenteVoComObjType> ComObjTypeTemp =
            new TemporaryPropertyDefinition<FenteVoComObjType, VariableModel>(
                "FenteVoComObjType.Temporary",
                x => x.GetRef().GetMetadata() is Metadata meta ? MetadataPropertiesFenteVo.ComObjType.Get(meta) : default(FenteVoComObjType),
                (x, value) =>
                {
                    var meta = x.GetRef().GetMetadataWritable();
                    MetadataPropertiesFenteVo.ComObjType.Set(meta, value);
                    // Referring to ComObjTypeTemp inside its own initializer works because the
                    // lambda only runs after the field has been assigned.
                    x.RaisePropertyChanged(ComObjTypeTemp.Name);
                });


        /// <summary>
        /// Without metadata the getter yields 0, which cannot be told apart from a stored number 0.
        /// </summary>
        public static readonly PropertyDefinitionBase<ushort> ComObjNumberTemp =
            new TemporaryPropertyDefinition<ushort, VariableModel>(
                "FenteVoComObjNumber.Temporary",
                x => x.GetRef().GetMetadata() is Metadata meta ? MetadataPropertiesFenteVo.ComObjNumber.Get(meta) : (ushort)0,
                (x, value) =>
                {
                    var meta = x.GetRef().GetMetadataWritable();
                    MetadataPropertiesFenteVo.ComObjNumber.Set(meta, value);
                    x.RaisePropertyChanged(ComObjNumberTemp.Name);
                });


        /// <summary>
        /// With no Metadata the getter yields default(FenteVoVarAccess), the same fallback pattern
        /// as ComObjTypeTemp.
        /// </summary>
        public static readonly PropertyDefinitionBase<FenteVoVarAccess> VarAccessTemp =
            new TemporaryPropertyDefinition<FenteVoVarAccess, VariableModel>(
                "FenteVoVarAccess.Temporary",
                x => x.GetRef().GetMetadata() is Metadata meta ? MetadataPropertiesFenteVo.VarAccess.Get(meta) : default(FenteVoVarAccess),
                (x, value) =>
                {
                    var meta = x.GetRef().GetMetadataWritable();
                    MetadataPropertiesFenteVo.VarAccess.Set(meta, value);
                    x.RaisePropertyChanged(VarAccessTemp.Name);
                });


        /// <summary>
        /// Without metadata the getter yields 0, so it cannot be told apart from a stored 0.
        /// </summary>
        public static readonly PropertyDefinitionBase<ushort> DecimalPlacesTemp =
            new TemporaryPropertyDefinition<ushort, VariableModel>(
                "DecimalPlaces.Temporary",
                x => x.GetRef().GetMetadata() is Metadata meta ? MetadataPropertiesFenteVo.DecimalPlaces.Get(meta) : (ushort)0,
                (x, value) =>
                {
                    var meta = x.GetRef().GetMetadataWritable();
                    MetadataPropertiesFenteVo.DecimalPlaces.Set(meta, value);
                    x.RaisePropertyChanged(DecimalPlacesTemp.Name);
                });


        /// <summary>
        /// The getter returns null rather than an empty string when the variable has no Metadata.
        /// </summary>
        public static readonly PropertyDefinitionBase<string> UserFriendlyNameTemp =
            new TemporaryPropertyDefinition<string, VariableModel>(
                "UserFriendlyName.Temporary",
                x => x.GetRef().GetMetadata() is Metadata meta ? MetadataPropertiesFenteVo.UserFriendlyName.Get(meta) : null,
                (x, value) =>
                {
                    var meta = x.GetRef().GetMetadataWritable();
                    MetadataPropertiesFenteVo.UserFriendlyName.Set(meta, value);
                    x.RaisePropertyChanged(UserFriendlyNameTemp.Name);
                });

        /// <summary>
        /// The value is handed to the metadata as given, and null is returned when there is no
        /// Metadata.
        /// </summary>
        public static readonly PropertyDefinitionBase<IEnumerable<string>> BitsUserFriendlyNameTemp =
            new TemporaryPropertyDefinition<IEnumerable<string>, VariableModel>(
                "BitsUserFriendlyName.Temporary",
                x => x.GetRef().GetMetadata() is Metadata meta ? MetadataPropertiesFenteVo.BitsUserFriendlyName.Get(meta) : null,
                (x, value) =>
                {
                    var meta = x.GetRef().GetMetadataWritable();
                    MetadataPropertiesFenteVo.BitsUserFriendlyName.Set(meta, value);
                    x.RaisePropertyChanged(BitsUserFriendlyNameTemp.Name);
                });

    }
}
