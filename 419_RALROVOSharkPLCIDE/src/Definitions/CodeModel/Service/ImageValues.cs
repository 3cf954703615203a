/*
 * Mirrors one controller's parsed VM image as runtime value nodes. The constructor binds to a
 * controller reference. Whenever the referenced item or its parsed image changes, the image's
 * array, struct and FB type sections are first walked into per-type tables of field offsets and
 * one-byte "en" fields. Every non-internal variable section then gets a root VariableValueNode
 * built from those tables. Nodes whose type still matches survive an image change with only their
 * source swapped, and the rest are replaced or dropped. Lookup methods turn a VariableModel's
 * parent chain into its root node and pass the chain on to that node.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service
{
	// UID[UId]
	public class ImageValues : IDisposable
	{
		/// <summary>
		/// The controller this instance follows; a change of its Element re-targets the image
		/// subscription.
		/// </summary>
		public readonly ItemReference ControllerRef;

		/// <summary>
		/// Subscription to ControllerRef's Element property, kept so Dispose can detach it.
		/// </summary>
		private IDisposable m_ControllerRefSubscription;
		/// <summary>
		/// Subscription to the current controller's parsed-image property; replaced on each
		/// controller change and null while ControllerRef points to no item.
		/// </summary>
		private IDisposable m_ParsedImageSubscription;

		// UId+DataType[XYZ]
		private Dictionary<SectionMapKey, VariableValueNode> m_VariableNodes;

		// UId[2 -> De, 4 -> De, 6 -> De]
		internal Dictionary<DataTypeSection, (int Offset, int Size, DataTypeSection Type, int FieldIndex)[]> m_EnValuesMap;
		/// <summary>
		/// Same shape as m_EnValuesMap, but it holds only an FB's or struct's own en fields plus,
		/// for an FB, its parent's root entries; arrays never get an entry.
		/// </summary>
		internal Dictionary<DataTypeSection, (int Offset, int Size, DataTypeSection Type, int FieldIndex)[]> m_RootEnValuesMap;
		/// <summary>
		/// Per struct or FB type, maps each field's canonical identifier to its offset, type and
		/// value index.
		/// </summary>
		internal Dictionary<DataTypeSection, Dictionary<IIdentifier, OffsetNode>> m_TokenMap;

		public ImageValues(ItemReference controllerRef)
		{
			this.ControllerRef = controllerRef;
			this.m_VariableNodes = new Dictionary<SectionMapKey, VariableValueNode>();
			// Called directly before subscribing, so an element already set at construction is
			// processed at once; the subscription only reacts to later changes.
			this.OnControllerRefTargetChanged(ControllerRef);
			m_ControllerRefSubscription = ControllerRef.AddPropertyChangedHandler(OnControllerRefTargetChanged, nameof(ItemReference.Element)); // lgtm [cs/unsubscribe]
		}

		private void OnControllerRefTargetChanged(ItemReference reference)
		{
			// The previous controller's image subscription is dropped first, so image changes on a
			// controller no longer referenced stop reaching this instance.
			m_ParsedImageSubscription?.Dispose();
			Item controller = reference.Element;
			
			if (controller != null)
			{
				m_ParsedImageSubscription = controller.AddPropertyChangedHandler
				(
					OnParsedImageChanged,
					CompilationProperties.ParsedVmImageProperty.Name
				); // lgtm [cs/unsubscribe]

				// Processes the image the controller already holds, since the handler just added
				// only fires on later changes.
				OnParsedImageChanged(controller);
			}
			else
				m_ParsedImageSubscription = null;
		}

		/// <summary>
		/// If the new image is null, nothing is touched: existing nodes stay and no event is
		/// published.
		/// </summary>
		private void OnParsedImageChanged(Item controller)
		{
			ItemReference controllerRef = controller.GetRef();
			Dictionary<SectionMapKey, VariableValueNode> addedSections = new Dictionary<SectionMapKey, VariableValueNode>();

			Image parsedImage = CompilationProperties.ParsedVmImageProperty.Get(controller);
			if (parsedImage != null)
			{
				HashSet<SectionMapKey> OldVariableSectionsList = new HashSet<SectionMapKey>();

				// The maps are replaced, not cleared, so GenerateTokenMaps only finds types of the
				// current image.
				this.m_EnValuesMap = new Dictionary<DataTypeSection, (int Offset, int Size, DataTypeSection Type, int FieldIndex)[]>();
				this.m_RootEnValuesMap = new Dictionary<DataTypeSection, (int Offset, int Size, DataTypeSection Type, int FieldIndex)[]>();
				this.m_TokenMap = new Dictionary<DataTypeSection, Dictionary<IIdentifier, OffsetNode>>();

				// Type tables are built before any node because CreateVariableNode reads
				// m_EnValuesMap. A present key, even with a null value, marks a type as done, so
				// types already reached by recursion are skipped.
				for (int i = 0; i < parsedImage.Sections.Count; i++)
					if (parsedImage.Sections[i] is DataTypeSection typeSection)
						if (typeSection is ArraySection || typeSection is StructSection || typeSection is FBSection)
						{
							if (!m_EnValuesMap.TryGetValue(typeSection, out _))
								GenerateTokenMaps(typeSection);
						}

				// Parse new VariableSections
				for (int i = 0; i < parsedImage.Sections.Count; i++)
					if (parsedImage.Sections[i] is VariableSection varSection)
					{
						// Ignore internals
						if (varSection.IsInternal())
							continue;

						// The key identifies a variable across images, which lets a node outlive a
						// new image.
						SectionMapKey varsecKey = varSection.GetSectionMapKey();

						if (m_VariableNodes.TryGetValue(varsecKey, out var varNode))
						{
							// Update VarNodes
							if (CompareType(varSection.Type, varNode.Source.Type))
							{
								// Same layout per CompareType: the node and whatever holds it are
								// kept, and only its source section is swapped.
								varNode.Source = varSection;
								OldVariableSectionsList.Add(varsecKey);
							}
							else
							{
								// Type changed: the replacement is stored before the old node is
								// told it was deleted, and it is reported as added.
								VariableValueNode newVarNode = CreateVariableNode(varSection, controllerRef);
								m_VariableNodes[varsecKey] = newVarNode;
								varNode.OnDeleted();
								OldVariableSectionsList.Add(varsecKey);

								addedSections.Add(varsecKey, newVarNode);
							}
						}
						else
						{
							// New VarNodes
							VariableValueNode newVarNode = CreateVariableNode(varSection, controllerRef);
							m_VariableNodes[varsecKey] = newVarNode;
							OldVariableSectionsList.Add(varsecKey);

							addedSections.Add(varsecKey, newVarNode);
						}
					}

				// Remove Leftovers
				var allVariableModels = m_VariableNodes.ToArray();
				// Every key seen in this image, whether kept, replaced or new, is in
				// OldVariableSectionsList; any other key is removed. The loop walks an array copy,
				// so entries can be removed from m_VariableNodes inside it.
				for (int i = 0; i < allVariableModels.Length; i++)
					if (!OldVariableSectionsList.Contains(allVariableModels[i].Key))
					{
						m_VariableNodes.Remove(allVariableModels[i].Key);
						allVariableModels[i].Value.OnDeleted();
					}
			}

			// Notify about new variables
			if (addedSections.Count > 0)
				CodeModelEvents.RuntimeInfoManagerValuesAddedEvent.Publish((controller,
					(IReadOnlyDictionary<SectionMapKey, VariableValueNode>)addedSections));
		}

		/// <summary>
		/// Each en entry is (offset within this type, level count, en field type, field index),
		/// where Size starts at 1 on the en field and gains one per enclosing level. Example: a
		/// struct with a one-byte "en" at offset 4 as field 2 gives (4, 1, type, 2). An array of 3
		/// such structs of size 8 then gives (4, 2, type, 2), (12, 2, type, 2) and (20, 2, type,
		/// 2).
		/// </summary>
		private void GenerateTokenMaps(DataTypeSection typeSection)
		{
			List<(int Offset, int Size, DataTypeSection Type, int FieldIndex)> enOffsets = null;
			List<(int Offset, int Size, DataTypeSection Type, int FieldIndex)> enRootOffsets = null;

			Dictionary<IIdentifier, OffsetNode> tokenMap = null;


			if (typeSection is FBSection fbSectionPre)
			{
				tokenMap = new Dictionary<IIdentifier, OffsetNode>();
				enOffsets = new List<(int Offset, int Size, DataTypeSection Type, int FieldIndex)>();
				enRootOffsets = new List<(int Offset, int Size, DataTypeSection Type, int FieldIndex)>();

				FBSection fbSection = fbSectionPre;

				// inherited offset
				if (fbSection.ParentFB is DataTypeSection fb)
				{
					// Parents
					if (!m_RootEnValuesMap.TryGetValue(fb, out var rootEns))
					{
						// The parent is processed on demand. The second lookup can still miss,
						// because a type with no root en fields gets no m_RootEnValuesMap entry.
						GenerateTokenMaps(fb);
						m_RootEnValuesMap.TryGetValue(fb, out rootEns);
					}

					if (rootEns != null)
						for (int i = 0; i < rootEns.Length; i++)
						{
							(int sOffset, int sSize, DataTypeSection sSection, int sFieldIndex) = rootEns[i];
							// Parent entries keep their offsets but count one more level.
							enRootOffsets.Add((sOffset, sSize + 1, sSection, sFieldIndex));
						}

					// Inherited
					m_EnValuesMap.TryGetValue(fb, out var ens);
					if (ens != null)
						for (int i = 0; i < ens.Length; i++)
						{
							(int sOffset, int sSize, DataTypeSection sSection, int sFieldIndex) = ens[i];
							enOffsets.Add((sOffset, sSize + 1, sSection, sFieldIndex));
						}

				}

				// "parents en values" offset
				bool hasParents = fbSection.ParentFB != null ? true : false;

				// self fields
				for (int i = 0; i < fbSection.Fields.Count; i++)
				{
					var fd = fbSection.Fields[i];
					// With a parent FB, own field indices start at 1 instead of 0; the same
					// shifted index goes into the en entries below.
					tokenMap.Add(CanonicalIdentifier.Create(fd.Name), new OffsetNode(fd.Offset, fd.Type, i + (hasParents ? 1 : 0)));

					// Only a field named exactly "en" whose type has size 1 counts.
					if (fd.Type.Size == 1 && fd.Name == "en")
					{
						enOffsets.Add((fd.Offset, 1, fd.Type, i + (hasParents ? 1 : 0)));
						enRootOffsets.Add((fd.Offset, 1, fd.Type, i + (hasParents ? 1 : 0)));
					}

					// child levels
					if (fd.Type is ArraySection || fd.Type is StructSection || fd.Type is FBSection)
					{
						// Nested en entries go only into enOffsets, never into the root list,
						// shifted by the field's offset. Example: a field at offset 16 whose type
						// has (4, 1, type, 2) adds (20, 2, type, 2).
						if (!m_EnValuesMap.TryGetValue(fd.Type, out var fieldEns))
						{
							GenerateTokenMaps(fd.Type);
							m_EnValuesMap.TryGetValue(fd.Type, out fieldEns);
						}
						if (fieldEns != null)
							for (int j = 0; j < fieldEns.Length; j++)
							{
								(int j_offset, int j_size, DataTypeSection j_type, int j_fieldIndex) = fieldEns[j];
								enOffsets.Add((fd.Offset + j_offset, j_size + 1, j_type, j_fieldIndex));
							}
					}
				}
			}

			else if (typeSection is StructSection structSection)
			{
				tokenMap = new Dictionary<IIdentifier, OffsetNode>();
				enOffsets = new List<(int Offset, int Size, DataTypeSection Type, int FieldIndex)>();
				enRootOffsets = new List<(int Offset, int Size, DataTypeSection Type, int FieldIndex)>();

				for (int i = 0; i < structSection.Fields.Count; i++)
				{
					var fd = structSection.Fields[i];
					tokenMap.Add(CanonicalIdentifier.Create(fd.Name), new OffsetNode(fd.Offset, fd.Type, i));

					if (fd.Type.Size == 1 && fd.Name == "en")
					{
						enOffsets.Add((fd.Offset, 1, fd.Type, i));
						enRootOffsets.Add((fd.Offset, 1, fd.Type, i));
					}

					// recursive search
					if (fd.Type is ArraySection || fd.Type is StructSection || fd.Type is FBSection)
					{
						if (!m_EnValuesMap.TryGetValue(fd.Type, out var fieldEns))
						{
							GenerateTokenMaps(fd.Type);
							m_EnValuesMap.TryGetValue(fd.Type, out fieldEns);
						}
						if (fieldEns != null)
							for (int j = 0; j < fieldEns.Length; j++)
							{
								(int j_offset, int j_size, DataTypeSection j_type, int j_fieldIndex) = fieldEns[j];
								enOffsets.Add((fd.Offset + j_offset, j_size + 1, j_type, j_fieldIndex));
							}
					}
				}
			}

			else if (typeSection is ArraySection arraySection)
			{
				// not any info

				if (arraySection.Type is ArraySection || arraySection.Type is StructSection || arraySection.Type is FBSection)
				{
					// Only arrays of array, struct or FB elements get an entry. Arrays of other
					// element types leave enOffsets null and write nothing, and arrays never get a
					// token map or root entries.
					enOffsets = new List<(int Offset, int Size, DataTypeSection Type, int FieldIndex)>();

					if (!m_EnValuesMap.TryGetValue(arraySection.Type, out var childEns))
					{
						GenerateTokenMaps(arraySection.Type);
						m_EnValuesMap.TryGetValue(arraySection.Type, out childEns);
					}
					if (childEns != null && childEns.Length > 0)
					{
						for (int M = 0; M < arraySection.Count; M++)
						{
							// Element M starts at M times the element size; with size 8, M = 2
							// starts at 16.
							int MOffset = arraySection.Type.Size * M;
							for (int i = 0; i < childEns.Length; i++)
							{
								(int sOffset, int sSize, DataTypeSection sSection, int sFieldIndex) = childEns[i];
								enOffsets.Add((MOffset + sOffset, sSize + 1, sSection, sFieldIndex));
							}
						}
					}
				}
			}

			// else primitives, they don't have any sub-info

			if (tokenMap != null)
				m_TokenMap[typeSection] = tokenMap;

			// An empty list is stored as null. The key still marks the type as processed, while
			// CreateVariableNode sees no en values.
			if (enOffsets != null)
				m_EnValuesMap[typeSection] = enOffsets.Count > 0 ? enOffsets.ToArray() : null;

			if (enRootOffsets != null && enRootOffsets.Count > 0)
				m_RootEnValuesMap[typeSection] = enRootOffsets.ToArray();
		}

		/// <summary>
		/// Returns an array copy, so callers can iterate it while m_VariableNodes changes.
		/// </summary>
		public VariableValueNode[] SnapshotRootNodes()
		{
			return m_VariableNodes.Values.ToArray();
		}

		/// <summary>
		/// When the variable's type has en entries, one VariableRuntimeInfo per entry is registered
		/// on the node. A type absent from the map or mapped to null gives a node with no en
		/// values.
		/// </summary>
		private VariableValueNode CreateVariableNode(VariableSection varSection, ItemReference controllerRef)
		{
			DataTypeSection vType = varSection.Type;
			VariableValueNode node = new VariableValueNode(varSection, this);

			if (m_EnValuesMap.TryGetValue(vType, out var enValues))
				if (enValues != null)
				{
					if (enValues.Length > 0)
					{
						VariableRuntimeInfo[] runtimeInfos = new VariableRuntimeInfo[enValues.Length];
						for (int i = 0; i < enValues.Length; i++)
							runtimeInfos[i] = new VariableRuntimeInfo(node, enValues[i].Offset, enValues[i].Type, enValues[i].Size, enValues[i].FieldIndex);

						node.RegisterEnValues(runtimeInfos);
					}
				}
			return node;
		}

		/// <summary>
		/// Compares layouts structurally. Two nulls match, and one null does not. Sizes are checked
		/// first. Structs and FBs compare field types position by position without looking at
		/// names, so two equal-sized structs with pairwise matching field types but different field
		/// names compare equal. FBs must also agree on having a parent and on its layout. Any two
		/// pointers, references or enums match, while mixed kinds fall through to false.
		/// </summary>
		private bool CompareType(DataTypeSection type1, DataTypeSection type2)
		{
			if ((type1 == null) || (type2 == null))
				return type1 == null && type2 == null ? true : false;

			if (type1.Size != type2.Size)
				return false;

			if (type1 is DerivedTypeSection || type2 is DerivedTypeSection)
			{

				while (type1 is DerivedTypeSection derived1)
					type1 = derived1.Type;

				while (type2 is DerivedTypeSection derived2)
					type2 = derived2.Type;

				// Derived types are unwrapped to their base on both sides, and the size check runs
				// again on the bases.
				return CompareType(type1, type2);
			}

			else if (type1 is PrimitiveTypeSection && type2 is PrimitiveTypeSection)
				return type1.UID == type2.UID;

			else if (type1 is StringSection str1 && type2 is StringSection str2)
				return CompareType(str1.Type, str2.Type);

			else if (type1 is PointerSection && type2 is PointerSection)
				return true;
			else if (type1 is ReferenceSection && type2 is ReferenceSection)
				return true;

			else if (type1 is ArraySection array1 && type2 is ArraySection array2)
				return CompareType(array1.Type, array2.Type);

			else if (type1 is StructSection struct1 && type2 is StructSection struct2)
			{
				if (struct1.Fields.Count == struct2.Fields.Count)
				{
					for (int i = 0; i < struct1.Fields.Count; i++)
					{
						FieldDescriptor field1 = struct1.Fields[i];
						FieldDescriptor field2 = struct2.Fields[i];

						if (!CompareType(field1.Type, field2.Type))
							return false;
					}

					return true;
				}
				return false;
			}

			else if (type1 is FBSection FB1 && type2 is FBSection FB2)
			{
				if ((FB1.ParentFB == null) != (FB2.ParentFB == null))
					return false;

				if (FB1.ParentFB != null)
					if (!CompareType(FB1.ParentFB, FB2.ParentFB))
						return false;

				if (FB1.Fields.Count != FB2.Fields.Count)
					return false;

				for (int i = 0; i < FB1.Fields.Count; i++)
				{
					FieldDescriptor field1 = FB1.Fields[i];
					FieldDescriptor field2 = FB2.Fields[i];

					if (!CompareType(field1.Type, field2.Type))
						return false;
				}

				return true;

			}

			else if (type1 is EnumSection && type2 is EnumSection)
				return true;

			else if (type1 is SubrangeSection subRange1 && type2 is SubrangeSection subRange2)
				return CompareType(subRange1.Type, subRange2.Type);

			return false;
		}

		public VariableRuntimeInfo GetCreateRuntimeInfo(VariableModel variableModel)
		{
			// The chain runs from the root variable to variableModel; its first element's key
			// selects the root node, and null comes back if the chain is empty or no node exists.
			ReadOnlySpan<VariableModel> chain = VariableModel.GetParentsAndSelf(variableModel);
			if (chain.Length > 0)
				if (this.TryGetRootNode(chain[0].GetSectionMapKey(), out var node))
				{
					// Passes true where TryGetRuntimeInfo passes false for the same lookup.
					VariableRuntimeInfo info = node.GetVariableInfo(chain, true);
					return info;
				}
			return null;
		}

		public bool TryGetRootNode(SectionMapKey sectionMapKey, out VariableValueNode variableNode)
		{
			variableNode = null;
			return m_VariableNodes.TryGetValue(sectionMapKey, out variableNode);
		}

		public bool TryGetRootNode(VariableModel variableModel, out VariableValueNode variableNode)
		{
			// Looks up by the model's root variable; a model with no root gives false.
			VariableModel root = variableModel.VariableModelParentOrSelf;
			if (root == null)
			{
				variableNode = null; return false;
			}
			return m_VariableNodes.TryGetValue(root.GetSectionMapKey(), out variableNode);
		}

		public bool TryGetRuntimeInfo(VariableModel variableModel, out VariableRuntimeInfo variableRuntimeInfo)
		{
			variableRuntimeInfo = null;
			ReadOnlySpan<VariableModel> varChain = VariableModel.GetParentsAndSelf(variableModel);
			if (this.TryGetRootNode(varChain[0].GetSectionMapKey(), out var node))
				variableRuntimeInfo = node.GetVariableInfo(varChain, false);

			return variableRuntimeInfo != null;
		}

		/// <summary>
		/// Returns an empty span when no root node matches the chain's first element.
		/// </summary>
		public ReadOnlySpan<VariableRuntimeInfo> GetCreateEnValues(VariableModel variableModel)
		{
			ReadOnlySpan<VariableModel> varChain = VariableModel.GetParentsAndSelf(variableModel);
			if (this.TryGetRootNode(varChain[0].GetSectionMapKey(), out var node))
				return node.GetEnValues(varChain);

			return ReadOnlySpan<VariableRuntimeInfo>.Empty;
		}

		#region RuntimeFlags
		/// <summary>
		/// Resets each root node: the read value becomes NoValue stamped DateTime.MinValue, the
		/// flags get a fixed value, a pending write is dropped with its value zeroed, and every sub
		/// value is set to NoValue.
		/// </summary>
		public void ClearPendingValues()
		{
			var vNodes = SnapshotRootNodes();
			foreach (VariableValueNode varNode in vNodes)
			{
				varNode.UpdateReadValue(VariableRuntimeInfo.NoValue, DateTime.MinValue);

				VariableFlagsModel varFlags = varNode.Flags;
				varFlags.Value = 0x40000000;
				if (varFlags.IsWriteProcess)
				{
					varFlags.IsWriteProcess = false;
					varFlags.ValueToWrite = 0;
				}
				foreach (var subInfo in varNode.SubValues)
					subInfo.SetValue(VariableRuntimeInfo.NoValue, false);
			}
		}
		#endregion

		#region IDisposable
		/// <summary>
		/// Only detaches the two subscriptions; the node maps stay as they are.
		/// </summary>
		public void Dispose()
		{
			m_ControllerRefSubscription?.Dispose();
			m_ControllerRefSubscription = null;

			m_ParsedImageSubscription?.Dispose();
			m_ParsedImageSubscription = null;
		}
		#endregion

		#region Helper Structs
		/// <summary>
		/// Entry of m_TokenMap: the field's byte offset within its type, its type, and ValueIndex,
		/// the field's position plus one in an FB with a parent.
		/// </summary>
		[System.Diagnostics.DebuggerDisplay("[{ValueIndex}] @{Offset} - {Type}")]
		internal struct OffsetNode
		{
			public int Offset;
			public DataTypeSection Type;

			public int ValueIndex;

			public OffsetNode(int offset, DataTypeSection type, int valueIndex)
			{
				Offset = offset;
				Type = type;

				ValueIndex = valueIndex;
			}
		}
		#endregion
	}
}
