using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using static RALROVO.ApplicationModel.Infrastructure.Document.Factory;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using TypeModel = RALROVO.SharkPLC.ImageParser.TypeModel;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using ItemReference = RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ItemReference;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service
{
	/// <summary>
	/// Represents a compiled variable value, created by the <see cref="ImageValues"/> class
	/// </summary>
	public class VariableValueNode : CommunicationValueBase<VariableRuntimeInfo, VariableValueNode>
	{
		public VariableSection Source;
		private ImageValues m_Owner;
		/// <summary>
		/// Point in time when this node was communicated with. Used for priority control of the node when it is a member of a read-carrier.
		/// </summary>
		private DateTime m_PriorityStamp;
		/// <summary>
		/// The closest ancestral array - if any - with an initial-values
		/// </summary>
		public VariableRuntimeInfo[] EnValues;

		public ItemReference ControllerRef => m_Owner.ControllerRef;
		public override TypeModel.ITypeDefinition Type => Source.Type;

		/// <summary>
		/// Point in time when this node was communicated with. Used for priority control of the node when it is a member of a read-carrier.
		/// </summary>
		public DateTime PriorityStamp
		{
			get => m_PriorityStamp;
			set => DoPropertyChange(ref m_PriorityStamp, nameof(PriorityStamp), value);
		}

		public VariableFlagsModel Flags { get; private set; }

		internal VariableValueNode(VariableSection source, ImageValues owner)
			: base(GetInitialSubValueSize(source.Type))
		{
			Source = source;
			m_RootSegment = new VariableRuntimeInfo(this, 0, source.Type, 0, 0);
			Flags = new VariableFlagsModel();
			m_Owner = owner;
		}

		/// <summary>
		/// Sizes the initial sub-value capacity from the root type's sub-value count, growing more
		/// slowly for large types. For example, 8 stays 8, 100 gives 51 and 400 gives 101. A null
		/// type gives 0.
		/// </summary>
		private static int GetInitialSubValueSize(DataTypeSection type)
		{
			int rootEnValueCount = type?.GetSubValueCount() ?? 0;
			if (rootEnValueCount <= 8) return rootEnValueCount;
			if (rootEnValueCount > 128) return rootEnValueCount / 4 + 1;
			return rootEnValueCount / 2 + 1;
		}

		protected override VariableRuntimeInfo CreateSegmentNode(VariableValueNode owner, int offset, TypeModel.ITypeDefinition type, int depth, int valueIndex)
		{
			return new VariableRuntimeInfo(owner, offset, type, depth, valueIndex);
		}

		/// <summary>
		/// Retrieves the segment node that is represented by the given array of <see cref="RALROVO.SharkPLC.ExecutableImage.DatabaseSchema.VariableModel"/> objects
		/// </summary>
		/// <param name="createIfNotPresent">In true the missing segment nodes are created and returned if any are missing part of the segment node hierarchy</param>
		internal VariableRuntimeInfo GetVariableInfo(ReadOnlySpan<VariableModel> vmSpan, bool createIfNotPresent)
		{
			// An empty path names no variable. A single element is the variable itself, so it maps
			// to the root segment.
			if (vmSpan.Length == 0) return null;
			if (vmSpan.Length == 1) return RootSegment;

			DataTypeSection segmentType = Source.Type;
			int valueIndex = 0;
			int depth = 0;
			int offset = 0;

			// Walks the path from its second element, adding field and element offsets and depths
			// to reach the addressed segment. Any step that cannot be resolved gives null rather
			// than a partial node.
			for (int i = 1; i < vmSpan.Length; i++)
			{
				if (segmentType == null) return null;
				VariableModel vm = vmSpan[i];
				if (vm.Role is VariableModel.FieldRole fr)
				{
					if (m_Owner.m_TokenMap.TryGetValue(segmentType, out var valueMap))
					{
						if (valueMap.TryGetValue(fr.Variable.NameIdentifier, out var valueTuple))
						{
							(offset, segmentType, valueIndex) = (offset + valueTuple.Offset, valueTuple.Type, valueTuple.ValueIndex);
							depth++;
						}
						else return null;
					}
					else return null;
				}
				else if (vm.Role is VariableModel.ArrayElementRole aer)
				{
					if (segmentType is ArraySection arraySec)
					{
						arraySec.GetArrayElementIndicies(aer.Index, out segmentType, out int eOffset, out int eDepth, out valueIndex);
						offset += eOffset;
						depth += eDepth;
					}
					else return null;
				}
				else if (vm.Role is VariableModel.BaseClassRole)
				{
					// A base-class step on a type that is not an FBSection leaves the type
					// unchanged and is skipped rather than failing the lookup.
					if (segmentType is FBSection fbs)
					{
						segmentType = fbs.ParentFB;
						// The value index restarts at 0 for the parent type, while the offset
						// stays as it is.
						valueIndex = 0;
						depth++;
					}
				}
			}

			return GetCreateSegmentNode(createIfNotPresent, segmentType, offset, depth, valueIndex);
		}

		/// <summary>
		/// Call this only once in the life-cycle of this object to elevate its flags with the 'InSync'
		/// and 'Overwritten' to mark that this instance should no longer be communicated with if it stays referenced
		/// </summary>
		internal void OnDeleted()
		{
			// This must run only once, because it replaces the whole flag value rather than adding
			// bits to it.
			Flags.Value = 0x40000000;
			// Clearing the read value with a minimum timestamp leaves no stale live value visible
			// on a node that may still be referenced.
			UpdateReadValue(VariableRuntimeInfo.NoValue, DateTime.MinValue);
		}

		/// <summary>
		/// Retrieves those initial-value carrier array nodes that are in scope relative to the root of the given variable
		/// </summary>
		internal ReadOnlySpan<VariableRuntimeInfo> GetEnValues(ReadOnlySpan<VariableModel> vmSpan)
		{
			// Returns nothing when initial-value arrays were never registered for this node.
			if (EnValues == null) return ReadOnlySpan<VariableRuntimeInfo>.Empty;
			//Find in scope array offsets from the variable base type down to the last segment
			DataTypeSection segmentType = Source.Type;
			// Collects the offsets of every initial-value array that encloses the addressed
			// segment. These start with the root type's own arrays, and each deeper type's arrays
			// are shifted by the running offset.
			List<int> scopedEnOffsets = new List<int>();
			if (m_Owner.m_RootEnValuesMap.TryGetValue(segmentType, out var enVals))
			{
				for (int i = 0; i < enVals.Length; i++)
					scopedEnOffsets.Add(enVals[i].Item1);
			}
			int offset = 0;
			for (int i = 1; i < vmSpan.Length; i++)
			{
				if (segmentType == null) return ReadOnlySpan<VariableRuntimeInfo>.Empty;
				VariableModel vm = vmSpan[i];
				if (vm.Role is VariableModel.FieldRole fr)
				{
					if (m_Owner.m_TokenMap.TryGetValue(segmentType, out var valueMap))
					{
						if (valueMap.TryGetValue(fr.Variable.NameIdentifier, out var valueTuple))
						{
							segmentType = valueTuple.Type;
							offset += valueTuple.Offset;
							// For field steps the map entry is also checked for null before it is
							// read; the array-step branch below does not make that check.
							if (m_Owner.m_RootEnValuesMap.TryGetValue(segmentType, out enVals) && enVals != null)
							{
								for (int j = 0; j < enVals.Length; j++)
									scopedEnOffsets.Add(enVals[j].Item1 + offset);
							}
						}
						else return ReadOnlySpan<VariableRuntimeInfo>.Empty;
					}
					else return ReadOnlySpan<VariableRuntimeInfo>.Empty;
				}
				else if (vm.Role is VariableModel.ArrayElementRole aer)
				{
					if (segmentType is ArraySection arraySec)
					{
						arraySec.GetArrayElementIndicies(aer.Index, out segmentType, out int eOffset, out int _, out int _);
						// An element offset at or past the array size is treated as out of range,
						// so no arrays are returned.
						if (eOffset >= arraySec.Size) return ReadOnlySpan<VariableRuntimeInfo>.Empty;
						offset += eOffset;
						if (m_Owner.m_RootEnValuesMap.TryGetValue(segmentType, out enVals))
						{
							for (int j = 0; j < enVals.Length; j++)
								scopedEnOffsets.Add(enVals[j].Item1 + offset);
						}
					}
					else return ReadOnlySpan<VariableRuntimeInfo>.Empty;
				}
				else if (vm.Role is VariableModel.BaseClassRole)
				{
					if (segmentType is FBSection fbs)
					{
						segmentType = fbs.ParentFB;
					}
				}
			}
			if (scopedEnOffsets.Count == 0) return ReadOnlySpan<VariableRuntimeInfo>.Empty;
			//Find the nodes relative to all in scope offsets
			VariableRuntimeInfo[] scopedEns = new VariableRuntimeInfo[scopedEnOffsets.Count];
			// Matches the collected offsets against EnValues with a binary search per offset. This
			// relies on EnValues being sorted by Offset and on the offsets being sorted here in
			// ascending order.
			scopedEnOffsets.Sort();
			int enIndex = 0, foundCount = 0, minIndex = 0, maxIndex = EnValues.Length - 1;
			while (enIndex < scopedEns.Length)
			{
				if (minIndex > maxIndex)
				{
					// No node for this offset; continue with the next offset from the same lower bound.
					enIndex++;
					maxIndex = EnValues.Length - 1;
					continue;
				}
				int midIndex = minIndex + (maxIndex - minIndex) / 2;
				if (EnValues[midIndex].Offset == scopedEnOffsets[enIndex])
				{
					scopedEns[foundCount++] = EnValues[midIndex];
					enIndex++;
					// Each match narrows the lower bound past the found entry and reopens the
					// upper bound, so the next search starts after it.
					minIndex = midIndex + 1;
					maxIndex = EnValues.Length - 1;
					continue;
				}
				else if (EnValues[midIndex].Offset < scopedEnOffsets[enIndex])
				{
					minIndex = midIndex + 1;
					continue;
				}
				else
				{
					maxIndex = midIndex - 1;
					continue;
				}
			}
			// When some offsets have no matching node, only the matched nodes are returned,
			// because unmatched offsets are skipped.
			if (foundCount == scopedEns.Length) return scopedEns;
			else return new ReadOnlySpan<VariableRuntimeInfo>(scopedEns, 0, foundCount);
		}

		/// <summary>
		/// Registers and indexes the intitial-value carrier array nodes for future reference during runtime
		/// </summary>
		internal void RegisterEnValues(VariableRuntimeInfo[] enValues)
		{
			// The arrays are added to the sub-values as well as indexed here, so GetEnValues can
			// look them up by offset while they still take part in communication.
			m_SubValues.AddRange(enValues);
			EnValues = enValues;
		}
	}
}
