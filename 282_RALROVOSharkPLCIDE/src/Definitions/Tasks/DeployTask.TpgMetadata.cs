/*
 * Adds TPG schedule state data to the V2 metadata document of a deployed image.
 * SetupCommonMetadata walks the variable and type entries already in the document, resolves each
 * against the variable manager or the library, and passes matches to WriteVariableMetadata and
 * WriteTypeMetadata, which append schedule/states/s elements. Type entries get their descriptor's
 * default states. Variables and fields get their own states only when these differ from the
 * defaults, as judged by IsTypeStates and IsVariableStates. Variable states are also packed into a
 * shared metadata extension, and at the end the tag and attribute names used are registered as
 * tokens in one code page.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel.Composition;

using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.ApplicationModel.Infrastructure.CompositionServices;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Holds no state of its own; everything passes through the DeployTaskParameters and the
    /// metadata document that belongs to its image.
    /// </summary>
    internal class DeployCommonMetadata
    {
        /// <summary>
        /// Code page under which the six schedule tag and attribute tokens are registered at the
        /// end of SetupCommonMetadata.
        /// </summary>
        public const int TpgMetadataCodePage = 5;

        /// <summary>
        /// Run through the Task attribute with the two task names; it dereferences param.Image and
        /// its parsed VM image, so both must be set by the time it is called.
        /// </summary>
        [Task(TaskNames.SetupImage, TaskNames.PrepareMetadata)]
        private static void SetupCommonMetadata(DeployTaskParameters param)
        {

            // A prior error stops the step before the document is touched, so no tokens are
            // registered either.
            if (param.ContainsError) { return; }
            // Only a V2 metadata section carries the document; any other section type leaves this
            // method doing nothing.
            var mdV2 = param.Image.Metadata as MetadataSectionV2;

            if (mdV2 != null)
            {

                MetadataDocument xmlDoc = mdV2.MetadataDocument;
                XmlNodeList variables = xmlDoc.SelectNodes("/metadata/variables/v");
                if (variables.Count > 0)
                {
                    foreach (XmlElement varXml in variables.OfType<XmlElement>())
                    {
                        var varFullName = varXml.GetAttribute("name");
                        // Names the variable manager cannot resolve are skipped silently, with no
                        // error.
                        var variable = VariableManager.Current.Get(IdentifierHelpers.Parse(varFullName));
                        if (variable is not null)
                        {
                            String varIdStr = varXml.GetAttribute("id");
                            uint varId;
                            // An id that is present but not a valid uint, for example empty or
                            // negative, aborts the whole step with an exception, unlike an unknown
                            // name.
                            if (!uint.TryParse(varIdStr, out varId))
                            {
                                throw new Exception(SH.Format(GT._("Unexpected value '{0}' in id"), varIdStr));
                            }
                            // The id is looked up as a section UID in the parsed image; only
                            // variable sections get metadata, because the offset calculation needs
                            // the section's type.
                            var section = param.Image.VmImageSection.ParsedImage.GetSectionForUID(varId);
                            if (section is VariableSection varSection)
                            {
                                WriteVariableMetadata(param, varXml, xmlDoc, varSection, varId, variable);
                            }
                        }
                    }
                }

                var types = xmlDoc.SelectNodes("/metadata/types/t");
                if (types.Count > 0)
                {
                    foreach (XmlElement typeXml in types.OfType<XmlElement>())
                    {
                        var typeFullName = typeXml.GetAttribute("name");
                        var ident = IdentifierHelpers.Parse(typeFullName);
                        // Only compound identifiers are looked up as library elements; simple
                        // names, unresolved references and elements that are not types are
                        // skipped.
                        if (ident is ICompoundIdentifier compoundIdent)
                        {
                            var typeInfo = LibraryElementReference.Create(compoundIdent);
                            if (typeInfo.IsResolved)
                            {
                                if (typeInfo.Element is Type type)
                                {
                                    WriteTypeMetadata(typeXml, xmlDoc, param.Image, type);
                                }
                            }
                        }
                    }
                }
                // create hook for tpg in ui
                xmlDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, TpgMetadataCodePage, (byte)5, "schedule");
                // These entries name exactly the tags and attributes that the Write methods
                // create, using token numbers 5 to 10 in the same code page.
                xmlDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, TpgMetadataCodePage, (byte)6, "states");
                xmlDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, TpgMetadataCodePage, (byte)7, "s");
                xmlDoc.AddNewToken(WBXmlDocument.TokenKind.Attribute, TpgMetadataCodePage, (byte)8, "value");
                xmlDoc.AddNewToken(WBXmlDocument.TokenKind.Attribute, TpgMetadataCodePage, (byte)9, "desc");
                xmlDoc.AddNewToken(WBXmlDocument.TokenKind.Attribute, TpgMetadataCodePage, (byte)10, "color");
            }
        }

        /// <summary>
        /// Appends the descriptor's default states to the type entry itself, and per-field states
        /// wherever a field's stored states differ from the defaults of that field's own type.
        /// </summary>
        private static void WriteTypeMetadata(XmlElement root, MetadataDocument xmlDoc, SharkExecutableImage image, LibraryElement type)
        {
            // Only function block types with a TPG descriptor get a default schedule; other types
            // still reach the field loop below.
            if (type is FunctionBlockType && StTypeDescriptorManager.Current.TryGetDescriptor<IStTypeTpgDescriptor>((Type)type, out var tpgDescriptor))
            {
                var states = tpgDescriptor.GetDefaultStates();
                var scheduleNode = xmlDoc.CreateElement("", "schedule", "");
                var statesNode = xmlDoc.CreateElement("", "states", "");
                foreach (var stateDescription in states)
                {
                    var stateNode = xmlDoc.CreateElement("", "s", "");
                    // Descriptor state values are not strings here, so they are written through
                    // ToString, the same form IsTypeStates compares against.
                    stateNode.Attributes.Append(xmlDoc.CreateAttribute("", "value", "", stateDescription.Value.ToString()));
                    stateNode.Attributes.Append(xmlDoc.CreateAttribute("", "desc", "", stateDescription.Description));
                    stateNode.Attributes.Append(xmlDoc.CreateAttribute("", "color", "", stateDescription.Color));
                    statesNode.AppendChild(stateNode);
                }

                scheduleNode.AppendChild(statesNode);
                root.AppendChild(scheduleNode);
            }

            // Relative path, so only fields listed under this type entry are visited.
            var fieldNodes = root.SelectNodes("structured/fields/f");
            var variablesChildren = type.Children.ToList();
            foreach (var fieldNode in fieldNodes.OfType<XmlElement>())
            {
                // The field name is wrapped in dollar signs before parsing, and the resulting
                // identifier is compared with each child's NameIdentifier.
                var nameIdent = IdentifierHelpers.Parse("$" + fieldNode.GetAttribute("name") + "$");
                var index = variablesChildren.FindIndex((LibraryElement el) => el.NameIdentifier.Equals(nameIdent));
                if (index != -1)
                {
                    var variable = variablesChildren[index] as Variable;
                    // The matched child is removed even when it is not a Variable, so each child
                    // pairs with at most one field node and a repeated field name can only match a
                    // further child of the same name.
                    variablesChildren.RemoveAt(index);
                    if (variable is not null)
                    {
                        if (variable.Type is FunctionBlockType &&
                           StTypeDescriptorManager.Current.TryGetDescriptor<IStTypeTpgDescriptor>((Type)variable.Type, out var tpgDescriptorType) &&
                            variable.TryGetExistingRef(out var variableRef))
                        {
                            var metadata = variableRef.GetMetadata();
                            // Fields whose stored state descriptions are still default, or equal
                            // to their type's defaults, get no schedule node.
                            if (metadata is not null && !MetadataPropertiesTpg.TpgStateDescriptions.HasDefaultValue(metadata))
                            {
                                var states = MetadataPropertiesTpg.TpgStateDescriptions.Get(metadata);
                                if (!IsTypeStates(states, tpgDescriptorType.GetDefaultStates()))
                                {
                                    var scheduleNode = xmlDoc.CreateElement("", "schedule", "");
                                    var statesNode = xmlDoc.CreateElement("", "states", "");
                                    foreach (var stateDescription in states)
                                    {
                                        var stateNode = xmlDoc.CreateElement("", "s", "");
                                        stateNode.Attributes.Append(xmlDoc.CreateAttribute("", "value", "", stateDescription.Value));
                                        stateNode.Attributes.Append(xmlDoc.CreateAttribute("", "desc", "", stateDescription.Description));
                                        stateNode.Attributes.Append(xmlDoc.CreateAttribute("", "color", "", stateDescription.Color));
                                        statesNode.AppendChild(stateNode);
                                    }

                                    scheduleNode.AppendChild(statesNode);
                                    fieldNode.AppendChild(scheduleNode);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the schedule for one variable, then recurses into its children, all against the
        /// same document entry, section and id.
        /// </summary>
        private static void WriteVariableMetadata(DeployTaskParameters param, XmlElement root, MetadataDocument xmlDoc, VariableSection varSection, uint id, VariableModel variable)
        {
            // Shared across calls: an extension created below is reused by every later variable in
            // this deploy.
            var variableExtension = param.MetadataExtensions;

            if (variable.Type is FunctionBlockType &&
               StTypeDescriptorManager.Current.TryGetDescriptor<IStTypeTpgDescriptor>((Type)variable.Type, out var tpgDescriptorType))
            {
                UInt32 offset = 0;
                // When the variable has parents, the chain after its first element is turned into
                // an offset inside the section's type.
                var allVariables = VariableModel.GetParentsAndSelf(variable);

                Lazy<XmlElement> variableNode;
                if (allVariables.Length > 1)
                {
                    if (!VariableModel.TryCalculateOffset(allVariables.Slice(1), varSection.Type, out offset, out var _))
                    {
                        // If no offset can be found the method returns here, so the children of
                        // this variable are not visited either.
                        return;
                    }

                    // Lazy, so no offset node is requested from the document unless a schedule is
                    // actually appended to it.
                    variableNode = new Lazy<XmlElement>(() => xmlDoc.GetCreateVariableOffsetNode(id, offset) as XmlElement);
                }
                else
                {
                    // A variable with no parents writes straight into its own variable entry.
                    variableNode = new Lazy<XmlElement>(() => root);
                }

                if (variable.TryGetExistingRef(out var variableRef))
                {
                    var full = variableRef.GetFullNameIdent();
                    var metadata = variableRef.GetMetadata();
                    if (metadata is not null && !MetadataPropertiesTpg.TpgStateDescriptions.HasDefaultValue(metadata))
                    {
                        var states = MetadataPropertiesTpg.TpgStateDescriptions.Get(metadata);
                        // States are written only when they differ from both the type's defaults
                        // and the states stored on variable.Variable; an instance whose states
                        // equal either one adds nothing.
                        if (!IsTypeStates(states, tpgDescriptorType.GetDefaultStates()) && !IsVariableStates(states, variable.Variable))
                        {
                            var scheduleNode = xmlDoc.CreateElement("", "schedule", "");
                            var statesNode = xmlDoc.CreateElement("", "states", "");
                            if (!variableExtension.TryGetValue("tpgStateDescriptions", out var tpgStateDescription))
                            {
                                // Created on first need and stored under its own key, so all later
                                // variables add to the same extension; 70 is passed to the
                                // constructor as is.
                                tpgStateDescription = new VlistExtension(70);
                                tpgStateDescription.Keys.Add("tpgStateDescriptions");
                                variableExtension["tpgStateDescriptions"] = tpgStateDescription;
                            }

                            var states2 = new StringBuilder();
                            foreach (var stateDescription in states)
                            {
                                var stateNode = xmlDoc.CreateElement("", "s", "");
                                stateNode.Attributes.Append(xmlDoc.CreateAttribute("", "value", "", stateDescription.Value));
                                stateNode.Attributes.Append(xmlDoc.CreateAttribute("", "desc", "", stateDescription.Description));
                                stateNode.Attributes.Append(xmlDoc.CreateAttribute("", "color", "", stateDescription.Color));
                                statesNode.AppendChild(stateNode);
                                // Example: states (0, Idle, green) and (1, Run, red) yield
                                // "0:Idle:green,1:Run:red" in states2.
                                var stateValue = $"{stateDescription.Value}:{stateDescription.Description}:{stateDescription.Color}";
                                if (states2.Length > 0)
                                {
                                    states2.Append(',');
                                }

                                states2.Append(stateValue);
                            }

                            // Keyed by the full name, so a later variable with the same full name
                            // overwrites the entry; the value is a one-element array holding the
                            // whole joined list.
                            tpgStateDescription.Values[full] = new string[] { states2.ToString() };
                            scheduleNode.AppendChild(statesNode);
                            // Reading Value here is the point where a nested variable's offset
                            // node is obtained from the document.
                            variableNode.Value.AppendChild(scheduleNode);
                        }
                    }
                }
            }

            // Children are visited whether or not this variable is a function block, so scheduled
            // instances nested inside plain structures are still reached.
            foreach (var childVariable in variable.Children.ToList())
            {
                WriteVariableMetadata(param, root, xmlDoc, varSection, id, childVariable);
            }
        }

        /// <summary>
        /// Returns true when every instance state has a matching entry among the element's stored
        /// states, comparing color and description case-insensitively and the value with
        /// object.Equals. Each match consumes one stored state, so duplicates must be matched by
        /// distinct entries. Extra stored states make the result false.
        /// </summary>
        private static bool IsVariableStates(PersistentStateDescription[] instanceStates, LibraryElement? variable)
        {
            if (variable is null)
            {
                // With no element there is nothing to compare, so the states count as different
                // and the caller writes them.
                return false;
            }

            if (!variable.TryGetExistingRef(out var variableRef))
            {
                return false;
            }

            var metadata = variableRef.GetMetadata();
            if (metadata is null)
            {
                return false;
            }

            // If the element's state descriptions are still at the default, the result is false,
            // since the instance states have already been found to differ from the type's defaults.
            if (MetadataPropertiesTpg.TpgStateDescriptions.HasDefaultValue(metadata))
            {
                return false;
            }

            if (!MetadataPropertiesTpg.TpgStateDescriptions.HasDefaultValue(metadata))
            {
                // Copied to a list so matched entries can be removed without touching the stored
                // metadata.
                var states = MetadataPropertiesTpg.TpgStateDescriptions.Get(metadata).ToList();

                if (instanceStates.Length != states.Count)
                {
                    return false;
                }

                foreach (var state in instanceStates)
                {
                    var stateIndex = states.FindIndex((PersistentStateDescription other) =>
                    {
                        return string.Equals(state.Color, other.Color, StringComparison.InvariantCultureIgnoreCase)
                            && string.Equals(state.Description, other.Description, StringComparison.InvariantCultureIgnoreCase)
                            && object.Equals(other.Value, state.Value);
                    });
                    if (stateIndex == -1)
                    {
                        return false;
                    }

                    states.RemoveAt(stateIndex);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true when the instance states equal the type's default states as a multiset,
        /// comparing color and description case-insensitively and the value as text.
        /// </summary>
        private static bool IsTypeStates(PersistentStateDescription[]? instanceStates, IEnumerable<IStateDescription> typeStates)
        {
            if (instanceStates is null)
            {
                // Missing instance states count as matching the defaults, so callers write no
                // schedule for them.
                return true;
            }

            // Copied to a list so each matched default can be removed and not reused for a second
            // instance state.
            var typeStates2 = typeStates.ToList();

            // Unequal counts can never match, since every instance state must consume exactly one
            // default.
            if (instanceStates.Length != typeStates2.Count)
            {
                return false;
            }

            foreach (var state in instanceStates)
            {
                var stateIndex = typeStates2.FindIndex((IStateDescription other) =>
                {
                    if (!string.Equals(state.Color, other.Color, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return false;
                    };

                    if (!string.Equals(state.Description, other.Description, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return false;
                    };

                    // The type value is compared through ToString, case-insensitively: a default
                    // value 2 becomes "2" and matches an instance value "2".
                    var otherVal = other.Value.ToString();
                    return string.Equals(state.Value, otherVal, StringComparison.InvariantCultureIgnoreCase);
                });
                if (stateIndex == -1)
                {
                    return false;
                }

                // Removing the match makes duplicates count: two instance states equal to one
                // default make the second lookup fail and the result false.
                typeStates2.RemoveAt(stateIndex);
            }
            return true;
        }
    }
}
