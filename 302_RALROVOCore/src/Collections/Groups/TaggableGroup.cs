using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Extensibility;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Extensions;

namespace RALROVO.Core.Collections.Groups
{
	/// <summary>
	/// Taggable group of simple elements with optional subgroups (folders).
	/// </summary>
	/// <typeparam name="T">The type of simple elements.</typeparam>
	[RALROVO.Core.Persistence.Serialization.SerializationGuidAttribute( "294C5DF6-1195-4dcd-AE9C-27A274F28C40" )]
	public class TaggableGroup<T> :
		RALROVO.Core.Persistence.Serialization.IRalrovoSerializable,
		RALROVO.Core.Extensibility.ITaggable
		where T :
			RALROVO.Core.Persistence.Serialization.IRalrovoSerializable,
			RALROVO.Core.Extensibility.ITaggable
	{
		#region fields

		/// <summary>
		/// The name of the group.
		/// </summary>
		private string m_Name;

		/// <summary>
		/// Tags assigned to the object.
		/// </summary>
		private List<RALROVO.Core.Extensibility.ITag> m_Tags;

		/// <summary>
		/// Simple elements.
		/// </summary>
		private List<T> m_SimpleElements;

		/// <summary>
		/// Sub groups (folders).
		/// </summary>
		private List<TaggableGroup<T>> m_SubGroups;

		#endregion


		#region properties

		/// <summary>
		/// An enumerator of the tags.
		/// </summary>
		public IEnumerable<RALROVO.Core.Extensibility.ITag> Tags
		{
			// Never returns null: a group with no tags yields an empty array, so callers can
			// enumerate without a null check.
			get
			{
				if( this.m_Tags != null )
				{
					return this.m_Tags;
				}

				return new RALROVO.Core.Extensibility.ITag[] { };
			}

			set
			{
				// Replaces the whole tag list rather than appending. Assigning null leaves an
				// empty list, not null, so Count checks elsewhere see zero tags.
				this.m_Tags = new List<RALROVO.Core.Extensibility.ITag>();
				if( value != null )
				{
					this.m_Tags.AddRange( value );
				}
			}
		}

		/// <summary>
		/// An enumerator of the simple elements.
		/// </summary>
		public IEnumerable<T> SimpleElements
		{
			// Returns null for a group made with the parameterless constructor until ReadFrom
			// runs, unlike Tags and SubGroups.
			get
			{
				return m_SimpleElements;
			}
		}

		/// <summary>
		/// An enumerator of the sub groups.
		/// </summary>
		public IEnumerable<TaggableGroup<T>> SubGroups
		{
			// Subgroups are created lazily, so an empty array stands in for the null list.
			get
			{
				if( m_SubGroups != null )
				{
					return m_SubGroups;
				}

				return new TaggableGroup<T>[] { };
			}
		}

		/// <summary>
		/// Returns null both when there are no subgroups and when no name matches. With duplicate
		/// names, the first match wins.
		/// </summary>
		public TaggableGroup<T> GetSubGroupByName( string name )
		{
			if( m_SubGroups == null )
				return null;
			return m_SubGroups.FirstOrDefault( ( i ) => i.m_Name == name );
		}

		/// <summary>
		/// The name of the group.
		/// </summary>
		public string Name
		{
			get
			{
				return m_Name;
			}

			set
			{
				m_Name = value;
			}
		}
		#endregion


		#region construction

		/// <summary>
		/// Initializes a new instance of TaggableGroup class.
		/// For deserialization only.
		/// </summary>
		public TaggableGroup()
		{
		}

		/// <summary>
		/// Initializes a new instance of TaggableGroup class.
		/// </summary>
		/// <param name="name">The name of the group.</param>
		public TaggableGroup( string name )
		{
			// Tags and subgroups stay null until first used, but the element list is always
			// created here. Add(T) relies on that, because it does not check for null.
			m_Name = name;

			m_Tags = null;

			m_SimpleElements = new List<T>();
			m_SubGroups = null;
		}
		#endregion


		#region methods

		/// <summary>
		/// Adds a simple element to group. Elements with the same name can be added more times.
		/// </summary>
		/// <param name="element">The element to add.</param>
		/// <remarks>Use with caution for elements with tags!</remarks>
		public void Add( T element )
		{
			// Duplicates are rejected by the element's own equality, so distinct instances with
			// equal names are still both added.
			if( !m_SimpleElements.Contains( element ) )
			{
				m_SimpleElements.Add( element );
			}
		}

		/// <summary>
		/// Adds a sub group to the group, unless it is already contained.
		/// </summary>
		/// <param name="group">The sub group to add.</param>
		public void Add( TaggableGroup<T> group )
		{
			// The subgroup list is created on first use.
			if( this.m_SubGroups == null )
			{
				this.m_SubGroups = new List<TaggableGroup<T>>();
			}

			// Containment uses reference or overridden equality, not Name, so two groups with the
			// same name can both be added here.
			if( !this.m_SubGroups.Contains( group ) )
			{
				this.m_SubGroups.Add( group );
			}
		}

		/// <summary>
		/// Adds an element '<paramref name="element"/>' in path '<paramref name="segments"/>'.
		/// </summary>
		/// <param name="segments">A path to add the element to.</param>
		/// <param name="element">An element to add.</param>
		/// <returns>Reference to group, to which the element was added.</returns>
		public TaggableGroup<T> AddOnPath( string[] segments, T element )
		{
			// Throws ArgumentException, not ArgumentNullException, for a null path.
			if( segments == null )
			{
				throw new ArgumentException( "segments" );
			}

			// An empty path adds the element to this group and returns this.
			return AddOnPath( segments, element, 0 );
		}

		/// <summary>
		/// Adds an element '<paramref name="element"/>' in path '<paramref name="segments"/>'
		/// starting with segment specified by '<paramref name="pathIndex"/>'.
		/// </summary>
		/// <param name="segments">A path to add the element to.</param>
		/// <param name="element">An element to add.</param>
		/// <param name="pathIndex">Zero-based index to start path with.</param>
		/// <returns>Reference to group, to which the element was added.</returns>
		private TaggableGroup<T> AddOnPath( string[] segments, T element, int pathIndex )
		{
			// Walks one segment per recursion level and reuses the first subgroup whose name
			// matches. For example, with ["a","b"], groups a and then a/b are found or created,
			// and the element lands in b.
			if( pathIndex < segments.Length )
			{
				TaggableGroup<T> sg = null;
				if( m_SubGroups == null )
				{
					m_SubGroups = new List<TaggableGroup<T>>();
				}

				foreach( TaggableGroup<T> i in m_SubGroups )
				{
					if( i.Name == segments[pathIndex] )
					{
						sg = i;
						break;
					}
				}

				if( sg == null )
				{
					m_SubGroups.Add( sg = new TaggableGroup<T>( segments[pathIndex] ) );
				}

				// The returned group is the deepest one on the path, not the group where the call
				// started.
				return sg.AddOnPath( segments, element, pathIndex + 1 );
			}
			else
			{
				Add( element ); // end of recursion
			}

			return this;
		}

		public void AddTag( ITag tag )
		{
			// Unlike Add(T), tags are not checked for duplicates, so the same tag can be added
			// twice.
			if( m_Tags == null )
			{
				m_Tags = new List<ITag>();
			}
			m_Tags.Add( tag );
		}

		public void RemoveTag( ITag tag )
		{
			if( m_Tags != null )
			{
				// When the tag is missing, or no tags exist, nothing happens.
				m_Tags.Remove( tag );
			}
		}
		#endregion

		#region ISerializable

		#region IRalrovoSerializable

		public string DefaultName
		{
			get
			{
				return "taggableGroup";
			}
		}

		public Guid TypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid( this.GetType() );
			}
		}
		#endregion IRalrovoSerializable


		/// <summary>
		/// Writes the object to the specified writer.
		/// </summary>
		/// <param name="writer">The writer to write to.</param>
		public void WriteTo( IWriter writer )
		{
			// This namespace string and the element names form the stored format. Changing any of
			// them makes previously saved groups unreadable.
			string ns = "http://dev.vendor.example/groups";
			writer.WriteValueAsAttribute( ns, "name", m_Name );

			// Empty tag lists are not written at all, and ReadFrom turns a missing list back into
			// null.
			if( this.m_Tags != null && this.m_Tags.Count > 0 )
			{
				bool omitTags;
				// If the parameter is absent, omitTags keeps its default of false, so tags are
				// written.
				writer.TryGetSerializationParameter( "omitTags", out omitTags );
				if( !omitTags )
				{
					writer.WriteListOfAbstractObjects( ns, "tags", "tag",
						RALROVO.Core.Extensibility.ITaggableHelper.ExtractSerializableTags( this.m_Tags ) );
				}
			}

			// The element list is always written. Subgroups are written only when non-empty,
			// matching the null normalization in ReadFrom.
			writer.WriteListOfObjects( ns, "elements", m_SimpleElements );

			if( m_SubGroups != null && m_SubGroups.Count > 0 )
			{
				writer.WriteListOfObjects( ns, "subGroups", "group", m_SubGroups );
			}
		}

		/// <summary>
		/// Reads itself from the specified reader.
		/// </summary>
		/// <param name="reader">The reader to read from.</param>
		public void ReadFrom( IReader reader )
		{
			string ns = "http://dev.vendor.example/groups";
			// A missing name attribute becomes an empty string, not null.
			m_Name = reader.ReadValueAsAttribute<string>( ns, "name", string.Empty );

			IList<IRalrovoSerializable> tagList = reader.ReadListOfAbstractObjects( ns, "tags", "tag" );

			// Entries that do not implement ITag are silently dropped.
			this.m_Tags = new List<RALROVO.Core.Extensibility.ITag>();

			foreach( IRalrovoSerializable t in tagList )
			{
				var tag = t as RALROVO.Core.Extensibility.ITag;
				if( tag != null )
				{
					this.m_Tags.Add( tag );
				}
			}

			// Normalizes to null so a loaded group matches a newly built one, where tags are
			// lazily created.
			if( this.m_Tags.Count == 0 )
			{
				this.m_Tags = null;
			}

			m_SimpleElements = new List<T>( reader.ReadListOfObjects<T>( ns, "elements" ) );
			m_SubGroups = new List<TaggableGroup<T>>( reader.ReadListOfObjects<TaggableGroup<T>>( ns, "subGroups", "group" ) );

			// The same normalization applies to subgroups: an empty list becomes null.
			if( m_SubGroups.Count == 0 )
			{
				m_SubGroups = null;
			}
		}
		#endregion

		/// <summary>
		/// Returns the name of the group.
		/// </summary>
		/// <returns>The name of the group.</returns>
		public override string ToString()
		{
			return m_Name;
		}

		#region Flattening

		/// <summary>
		/// Flattens the group.
		/// </summary>
		/// <typeparam name="K">Type of items in the flattened object.</typeparam>
		/// <param name="kind">Kind of enumeration.</param>
		/// <returns>Flattened object.</returns>
		/// <remarks>After converting, the tag definitions will not be deserialized automatically, thus
		/// the use of tags will be probably unsuccessful. One way around this is to deserialize the tags in ushering delegate.</remarks>
		public TaggableGroupFlattened<T, K> GetFlattened<K>( EnumeratorKind kind, CreateNewItemToOrderedListDelegate<T, K> createNewItemToOrderedList )
		{
			// By default no branches are pruned, so empty groups still appear in the flattened
			// result.
			return this.GetFlattened<K>( kind, createNewItemToOrderedList, PruneBehavior.None );
		}

		enum GetFlattenedHelperResult
		{
			DoNothing,
			RemoveLastElement
		}

		/// <summary>
		/// Gets the first flatten options tag of the group.
		/// </summary>
		/// <param name="group">The group to inspect.</param>
		/// <param name="fot">The found tag.</param>
		/// <returns>True, if the tag was found.</returns>
		private static bool GetFlattenOptionTag( TaggableGroup<T> group, out FlattenOptionsTag fot )
		{
			return RALROVO.Core.Extensibility.ITaggableHelper.TryGetFirstOfType<FlattenOptionsTag>( group.Tags, out fot );
		}

		/// <summary>
		/// Helper for GetFlattened enumerator in Pre mode.
		/// </summary>
		private static GetFlattenedHelperResult GetFlattenedPreHelper<K>(
			TaggableGroupFlattened<T, K> result,
			TaggableGroupTreeAccelerator<T> accel,
			TaggableGroup<T> group, int depth, int order,
			CreateNewItemToOrderedListDelegate<T, K> createNewItemToOrderedList,
			PruneBehavior pruneBehavior )
		{
			GetFlattenedHelperResult retResult = GetFlattenedHelperResult.DoNothing;
			// Depth is raised before the elements are added, so the root's own elements get depth
			// 1, and each subgroup level adds one more.
			depth = depth + 1;

			bool addedSimpleElementsOnThisLevel = false;
			if( group.m_SimpleElements != null )
			{
				for( int i = 0; i < group.m_SimpleElements.Count; i++ )
				{
					// The order counter is shared between elements and subgroup entries on one
					// level, and a subgroup's children restart from 0. For example, with two
					// elements and one subgroup, the orders are 1, 2 and 3.
					order = order + 1;
					// Counts as added only if result.TryAdd accepted at least one element.
					// Elements that were rejected leave the group treated as empty.
					addedSimpleElementsOnThisLevel |= result.TryAdd( group.m_SimpleElements[i], createNewItemToOrderedList, depth, order );
				}
			}

			//remove empty groups
			if( !addedSimpleElementsOnThisLevel )
			{
				FlattenOptionsTag fot;
				switch( pruneBehavior )
				{
					// In this mode an empty group is pruned unless its FlattenOptionsTag sets
					// KeepEmptyFolder.
					case PruneBehavior.PruneBranchesWithoutSimpleElems:
						retResult = GetFlattenedHelperResult.RemoveLastElement;
						if( TaggableGroup<T>.GetFlattenOptionTag( group, out fot ) )
						{
							if( fot.KeepEmptyFolder )
							{
								retResult = GetFlattenedHelperResult.DoNothing;
							}
						}
						break;
					// In this mode an empty group is kept unless a FlattenOptionsTag is present
					// and says not to keep it. With no tag, the group stays.
					case PruneBehavior.PruneEmptyBranchesOnlyWhenAllowedByTag:
						retResult = GetFlattenedHelperResult.DoNothing;
						if( TaggableGroup<T>.GetFlattenOptionTag( group, out fot ) )
						{
							if( !fot.KeepEmptyFolder )
							{
								retResult = GetFlattenedHelperResult.RemoveLastElement;
							}
						}
						break;
					case PruneBehavior.None:
						retResult = GetFlattenedHelperResult.DoNothing;
						break;
				}
			}

			if( group.m_SubGroups != null )
			{
				for( int i = 0; i < group.m_SubGroups.Count; i++ )
				{
					order = order + 1;
					TaggableGroupTreeAccelerator<T> levelAccel;
					// The path segment is added first so that the recursion can attach children
					// beneath it. If the child asks for removal, it is taken out again below.
					result.AddPathSegment( group.m_SubGroups[i].m_Name, depth, order, createNewItemToOrderedList, accel, out levelAccel );
					if( GetFlattenedPreHelper<K>( result, levelAccel, group.m_SubGroups[i], depth, 0, createNewItemToOrderedList, pruneBehavior ) == GetFlattenedHelperResult.RemoveLastElement )
					{
						// The accelerator entry and the last result element must both be removed
						// together, or the lookup and the list would drift apart.
						accel.NextLevelAccelerator.Remove( group.m_SubGroups[i].m_Name );
						result.RemoveLastElement();
					}
					else
						retResult = GetFlattenedHelperResult.DoNothing;
				}
			}

			return retResult;
		}

		public TaggableGroupFlattened<T, K> GetFlattened<K>( EnumeratorKind kind,
			CreateNewItemToOrderedListDelegate<T, K> createNewItemToOrderedList,
			PruneBehavior pruneBehavior )
		{
			// The traversal recurses with no visited set, so a cycle would never end. It is
			// rejected before any work starts.
			this.CheckCycle_Throw();

			TaggableGroupFlattened<T, K> result = new TaggableGroupFlattened<T, K>( this.m_Name );

			switch( kind )
			{
				case EnumeratorKind.Pre:
					GetFlattenedPreHelper<K>( result, result.m_Root, this, 0, 0, createNewItemToOrderedList, pruneBehavior );
					break;
				case EnumeratorKind.Post:
					// Only pre-order traversal is implemented.
					throw new System.NotSupportedException();
				default:
					throw new System.ArgumentException( "Unknown traverse enumerator kind" );
			}

			// Runs once after the traversal, so that any pruning done during the walk is already
			// reflected.
			result.Consolidate();

			return result;
		}
		#endregion Flattening

		#region GetObjectsOnPath
		/// <summary>
		/// Helper to verify that there are no cycles in the structure.
		/// </summary>
		private void CheckCycle_Throw()
		{
			if( this.HasCycle() )
			{
				throw new InvalidOperationException( "No cycles are allowed." );
			}
		}

		/// <summary>
		/// Gets objects on specified path of subgroups. If a group item is not found, simple 
		/// element is transformed instead. If path is empty, all objects in last selected group are returned.
		/// </summary>
		/// <typeparam name="K">The type of items to return.</typeparam>
		/// <param name="path">The path, used for selecting items.</param>
		/// <param name="elementTransformation">Element transformer.</param>
		/// <param name="simpleElementSuitability">Determines, whether a simple element is suitable for collectng.</param>
		/// <returns>
		/// If a simple element is found on specified path, the method returns this element if it is 
		/// successfully transformed (Item1 of the returned structure is true).
		/// Otherwise an array of all successfully transformed elements in last selected group.
		/// </returns>
		public K[] GetItemsOnPath<K>( RALROVO.Core.Collections.Tree.PathDefinition path,
			Func<T, Tuple<bool, K>> elementTransformation,
			Func<T, string, bool> simpleElementSuitability )
		{
			TaggableGroup<T> currGroup = this;
			T currElement;
			// Each segment first matches a subgroup by name and otherwise an element through
			// simpleElementSuitability. A segment that matches neither throws.
			foreach( string pathSeg in path.GetPathSegments() )
			{
				currGroup.GetSubGroupOrItem( pathSeg, simpleElementSuitability, out currGroup, out currElement );
				// A segment resolved to an element. When the transformation succeeds, that single
				// item is returned at once. Otherwise an empty array is returned.
				if( currGroup == null )
				{
					Tuple<bool, K> t = elementTransformation( currElement );
					if( t.Item1 )
					{
						return new K[] { t.Item2 };
					}
					return new K[] { };
				}
			}

			// No simple element found. Return list of all elements from last selected group or null.
			List<K> result = new List<K>( 2 * currGroup.m_SimpleElements.Count );

			TaggableGroup<T>.FillSimpleElements( currGroup, elementTransformation, result );

			return result.ToArray();
		}

		private static void FillSimpleElements<K>( TaggableGroup<T> currGroup,
			Func<T, Tuple<bool, K>> elementTransformation, List<K> result )
		{
			if( currGroup.m_SimpleElements != null )
			{
				for( int i = 0; i < currGroup.m_SimpleElements.Count; i++ )
				{
					Tuple<bool, K> t = elementTransformation( currGroup.m_SimpleElements[i] );
					if( t.Item1 )
					{
						result.Add( t.Item2 );
					}
				}
			}

			if( currGroup.m_SubGroups != null )
			{
				for( int i = 0; i < currGroup.m_SubGroups.Count; i++ )
				{
					FillSimpleElements( currGroup.m_SubGroups[i], elementTransformation, result );
				}
			}
		}

		/// <summary>
		/// Allows getting subgroup by given path segment or simple element. 
		/// At least one of items has to be found, otherwise a fatal error is encountered.
		/// </summary>
		/// <param name="pathSegment">The path segment, used for selection.</param>
		/// <param name="simpleElementSuitability">Determines, whether a simple element is suitable for collecting.</param>
		/// <param name="subGroup">Subgroup. When a simple element is found, return value is null.</param>
		/// <param name="element">Simple element. When subgroup is found, return value is default( T ).</param>
		private void GetSubGroupOrItem( string pathSegment,
			Func<T, string, bool> simpleElementSuitability,
			out TaggableGroup<T> subGroup, out T element )
		{
			// Subgroups are checked before elements, so a group and an element with the same
			// segment name resolve to the group.
			if( m_SubGroups != null )
			{
				for( int i = 0; i < m_SubGroups.Count; i++ )
				{
					if( m_SubGroups[i].Name == pathSegment )
					{
						subGroup = m_SubGroups[i];
						element = default( T );
						return;
					}
				}
			}

			if( m_SimpleElements != null )
			{
				for( int i = 0; i < m_SimpleElements.Count; i++ )
				{
					if( simpleElementSuitability( m_SimpleElements[i], pathSegment ) )
					{
						subGroup = null;
						element = m_SimpleElements[i];
						return;
					}
				}
			}

			// Reached only when neither a subgroup nor a suitable element matches the segment.
			throw new ArgumentException( "Invalid sub group name" );
		}
		#endregion GetObjectsOnPath

		#region Merge
		/// <summary>
		/// Merges the specified set of groups with the second set of groups. The elements of removed groups are merged with original ones
		/// and thus some elements will be removed or may be added to another group.
		/// </summary>
		/// <param name="firstSet">The first set of groups.</param>
		/// <param name="secondSet">The second set of groups, which contents will be merged to the first one.</param>
		/// <remarks>This method doesn't merge simple elements, which has anything set in the 'Tags' property!</remarks>
		public static void Merge( IList<TaggableGroup<T>> firstSet, IEnumerable<TaggableGroup<T>> secondSet )
		{
			// The cast picks the three-argument overload. Without a manager, elements are
			// appended, not deduplicated.
			Merge( firstSet, secondSet, (ITaggableGroupSimpleElementMergeManager<T>)null );
		}

		/// <summary>
		/// Merges the specified set of groups with the second set of groups. The elements of removed groups are merged with original ones
		/// and thus some elements will be removed or may be added to another group.
		/// </summary>
		/// <param name="firstSet">The first set of groups.</param>
		/// <param name="secondSet">The second set of groups, which contents will be merged to the first one.</param>
		/// <param name="mergeManager">Supports merging of simple elements.</param>
		public static void Merge( IList<TaggableGroup<T>> firstSet, IEnumerable<TaggableGroup<T>> secondSet, ITaggableGroupSimpleElementMergeManager<T> mergeManager )
		{
			if( secondSet == null )
			{
				return;
			}

			//we try to merge the second set of group to already existing groups in the first set. Merging are always done considering diffrent nesting of the sets.
			Dictionary<TaggableGroup<T>, bool> spareGroupsFromSecondSet = new Dictionary<TaggableGroup<T>, bool>();
			// Each group in the first set recurses over its own subtree against the whole second
			// set. A matched second group is marked false so it is not added again.
			if( firstSet != null && firstSet.Count > 0 )
			{
				foreach( TaggableGroup<T> thisGrp in firstSet )
				{
					thisGrp.Merge( secondSet, spareGroupsFromSecondSet, mergeManager );
				}
			}
			else
			{
				// With an empty or null first set, every group of the second set becomes a spare
				// and is appended.
				foreach( TaggableGroup<T> g in secondSet )
				{
					spareGroupsFromSecondSet[g] = true;
				}
			}

			//any group in second set that were not matched to any group in the first set will be added to the first set
			foreach( KeyValuePair<TaggableGroup<T>, bool> item in spareGroupsFromSecondSet )
			{
				if( item.Value )
				{
					// With a manager, spares are rebuilt through MergeGroup, so new instances are
					// added, not the original second-set groups.
					if( mergeManager != null )
						firstSet.Add( TaggableGroup<T>.MergeGroup( item.Key, mergeManager ) );
					else
						firstSet.Add( item.Key );
				}
			}

		}

		/// <summary>
		/// Merges the group - it nests and merges elements first and items from [subGroups] and [elements] will parent of new group.
		/// </summary>
		/// <param name="branch">The group to be merged.</param>
		private static TaggableGroup<T> MergeGroup( TaggableGroup<T> branch, ITaggableGroupSimpleElementMergeManager<T> mergeManager )
		{
			TaggableGroup<T> ret = new TaggableGroup<T>( branch.Name );
			// A new group has null tags, so MergeTags creates the list. Its elements start empty
			// from the constructor.
			TaggableGroup<T>.MergeTags( ref ret.m_Tags, branch.m_Tags );
			TaggableGroup<T>.MergeSimpleElements( ref ret.m_SimpleElements,
				branch.m_SimpleElements, mergeManager );

			if( branch.m_SubGroups != null )
			{
				foreach( TaggableGroup<T> subGrp in branch.m_SubGroups )
				{
					ret.Add( TaggableGroup<T>.MergeGroup( subGrp, mergeManager ) );
				}
			}
			return ret;
		}

		/// <summary>
		/// Merges itself and all nested groups with given set of groups.
		/// </summary>
		/// <param name="secondSet">The set of groups to merge with.</param>
		/// <param name="spareGroupsFromSecondSet">A set of groups from second set, which required spare.</param>
		private void Merge( IEnumerable<TaggableGroup<T>> secondSet, Dictionary<TaggableGroup<T>, bool> spareGroupsFromSecondSet, ITaggableGroupSimpleElementMergeManager<T> mergeManager )
		{
			this.CheckCycle_Throw();

			// for every group in second set
			foreach( TaggableGroup<T> secondGroup in secondSet )
			{
				secondGroup.CheckCycle_Throw();

				// Groups match by name only. The first-set group that matches absorbs the second
				// group's tags, elements and subgroups.
				if( m_Name == secondGroup.m_Name )
				{
					//if the name is matched, every item from the second group is merged with this group(tags, elements and subgroups)
					spareGroupsFromSecondSet[secondGroup] = false; //we dont want these groups

					MergeTags( ref m_Tags, secondGroup.m_Tags );
					MergeSimpleElements( ref m_SimpleElements, secondGroup.m_SimpleElements, mergeManager );

					// and we create sub groups, hoping the optimization allocates the pointer if unused
					if( m_SubGroups == null && secondGroup.m_SubGroups != null )
						m_SubGroups = new List<TaggableGroup<T>>();

					// always, since we may have got a match against an empty folder
					Merge( m_SubGroups, secondGroup.m_SubGroups, mergeManager );

				}
				else if( !spareGroupsFromSecondSet.ContainsKey( secondGroup ) )
				{
					// name is not matched, the group will be saved for spare (if it was NOT already matched somewhere)
					spareGroupsFromSecondSet[secondGroup] = true;
				}
			}
		}

		/// <summary>
		/// Merges two tag sets. When a tag is repeated in both sets, it is merged using merge method.
		/// </summary>
		/// <param name="firstTagSet">The first tag set.</param>
		/// <param name="secondTagSet">The second tag set.</param>
		private static void MergeTags( ref List<RALROVO.Core.Extensibility.ITag> firstTagSet, List<RALROVO.Core.Extensibility.ITag> secondTagSet )
		{
			if( secondTagSet == null || secondTagSet.Count == 0 )
			{
				return;
			}

			// Own duplicates are merged first, so each set holds distinct tags before the
			// cross-set merge. MergeOwnTags empties the list it is given.
			secondTagSet = MergeOwnTags( new List<RALROVO.Core.Extensibility.ITag>( secondTagSet ) );

			if( firstTagSet == null )
			{
				firstTagSet = new List<RALROVO.Core.Extensibility.ITag>( secondTagSet.Count );
			}

			firstTagSet = MergeOwnTags( firstTagSet );

			// Copied so that removing merged tags does not change the list of the group it came
			// from.
			secondTagSet = new List<RALROVO.Core.Extensibility.ITag>( secondTagSet ); // copy from second set

			// try to merge second tags
			foreach( RALROVO.Core.Extensibility.ITag firstTag in firstTagSet )
			{
				for( int siItem = 0; siItem < secondTagSet.Count; siItem++ )
				{
					// A tag that merged into firstTag is dropped, and the index steps back so the
					// next entry is not skipped.
					if( firstTag.Merge( secondTagSet[siItem] ) )
					{
						secondTagSet.RemoveAt( siItem );
						siItem--;
					}
				}
			}

			// Because firstTagSet is passed by ref, this updated list replaces the caller's field.
			firstTagSet.AddRange( secondTagSet ); // append the rest
		}

		/// <summary>
		/// Tries to merge tags in tag set(each with each)
		/// </summary>
		/// <param name="tags">The tags to merge.</param>
		/// <returns>All tag are unique.</returns>
		private static List<RALROVO.Core.Extensibility.ITag> MergeOwnTags( List<RALROVO.Core.Extensibility.ITag> tags )
		{
			if( tags == null )
			{
				return null;
			}

			List<RALROVO.Core.Extensibility.ITag> retList = new List<RALROVO.Core.Extensibility.ITag>( tags.Count );

			// Each pass takes the head tag, absorbs every later tag it merges with, and moves it
			// to the result. The input list is empty on return.
			while( tags.Count > 0 )
			{
				RALROVO.Core.Extensibility.ITag t = tags[0];
				for( int ti = 1; ti < tags.Count; ti++ )
				{
					if( t.Merge( tags[ti] ) )
					{
						tags.RemoveAt( ti );
						ti--;
					}
				}
				tags.RemoveAt( 0 );
				retList.Add( t );
			}

			return retList;
		}

		/// <summary>
		/// Merges two simple elements sets. When a tag is repeated in both sets, it is merged using merge method.
		/// </summary>
		/// <param name="firstElementSet">The first element set.</param>
		/// <param name="secondElementSet">The second element set.</param>
		/// <param name="mergeManager">
		/// Supports merging of simple elements. May be null. Method TaggableGroup&lt;T&gt;.EqualsForMerge 
		/// of supplied type should not consider Tags property, since all the tags are merged instead.
		/// </param>
		private static void MergeSimpleElements( ref List<T> firstElementSet,
			List<T> secondElementSet, ITaggableGroupSimpleElementMergeManager<T> mergeManager )
		{
			if( secondElementSet == null || secondElementSet.Count == 0 )
			{
				return;
			}

			if( firstElementSet == null )
			{
				firstElementSet = new List<T>( secondElementSet.Count );
			}

			if( mergeManager != null )
			{
				MergeSimpleElementsWithManager( firstElementSet, secondElementSet, mergeManager );
			}
			else
			{
				// just add the elements
				firstElementSet.AddRange( secondElementSet );
			}
		}

		/// <summary>
		/// Merges the simple elements set with the merge manager.
		/// </summary>
		/// <param name="firstElementSet">The first element set.</param>
		/// <param name="secondElementSet">The second element set.</param>
		/// <param name="mergeManager">The merge manager.</param>
		private static void MergeSimpleElementsWithManager( IList<T> firstElementSet,
			IList<T> secondElementSet, ITaggableGroupSimpleElementMergeManager<T> mergeManager )
		{
			List<T> newElements = new List<T>();

			for( int i = 0; i < secondElementSet.Count; i++ )
			{
				T element = secondElementSet[i];

				bool found = false;
				T foundElement = default( T );

				// Only the first element that is equal for merge takes the tags. Later equal ones
				// are left unchanged.
				for( int j = 0; j < firstElementSet.Count; j++ )
				{
					if( mergeManager.EqualsForMerge( firstElementSet[j], element ) )
					{
						found = true;
						foundElement = firstElementSet[j];
						break;
					}
				}

				if( found )
				{
					List<RALROVO.Core.Extensibility.ITag> foundElementTags = new List<RALROVO.Core.Extensibility.ITag>();
					List<RALROVO.Core.Extensibility.ITag> elementTags = new List<RALROVO.Core.Extensibility.ITag>();

					if( foundElement.Tags != null )
					{
						foundElementTags.AddRange( foundElement.Tags );
					}

					if( element.Tags != null )
					{
						elementTags.AddRange( element.Tags );
					}

					// The merged tags are reassigned to the element already in the first set. The
					// element from the second set is discarded.
					TaggableGroup<T>.MergeTags( ref foundElementTags, elementTags );

					foundElement.Tags = foundElementTags;
				}
				else
				{
					// Unmatched elements are collected in a separate list and appended after the
					// loop, so they are not compared against other new elements from the same
					// second set.
					newElements.Add( mergeManager.CreateItemFromOtherItem( element ) );
				}
			}

			// append elements not found in firstElementSet
			firstElementSet.AddRange( newElements );
		}

		#endregion Merge

		#region Sort
		/// <summary>
		/// Sorts by the structure by specified comparers.
		/// </summary>
		public void Sort( Comparison<T> elementsComparer, Comparison<TaggableGroup<T>> groupComparer )
		{
			// A null comparer skips sorting at that level but still recurses into the subgroups.
			if( m_SimpleElements != null && elementsComparer != null )
			{
				m_SimpleElements.Sort( elementsComparer );
			}

			if( m_SubGroups != null )
			{
				if( groupComparer != null )
				{
					m_SubGroups.Sort( groupComparer );
				}

				foreach( TaggableGroup<T> g in m_SubGroups )
				{
					g.Sort( elementsComparer, groupComparer );
				}
			}
		}
		#endregion Sort

		#region HasCycle
		/// <summary>
		/// Determines, whether structure contains any cycles.
		/// </summary>
		/// <returns>A value indicating whether structure contains any cycles.</returns>
		public bool HasCycle()
		{
			return TaggableGroup<T>.HasCycle( new HashSet<TaggableGroup<T>>(), this );
		}

		/// <summary>
		/// Determines, whether structure contains any cycles.
		/// </summary>
		/// <param name="visitedGroups">The groups, which were already visited.</param>
		/// <param name="group">The current group.</param>
		/// <returns>A value indicating whether structure contains any cycles.</returns>
		private static bool HasCycle( HashSet<TaggableGroup<T>> visitedGroups, TaggableGroup<T> group )
		{
			// Any group reached twice counts as a cycle, so a subgroup shared by two parents is
			// reported as a cycle even without a real loop.
			if( visitedGroups.Contains( group ) )
			{
				return true;
			}
			visitedGroups.Add( group );

			if( group.m_SubGroups != null && group.m_SubGroups.Count > 0 )
			{
				foreach( TaggableGroup<T> subGroup in group.m_SubGroups )
				{
					if( TaggableGroup<T>.HasCycle( visitedGroups, subGroup ) )
					{
						return true;
					}
				}
			}

			return false;
		}
		#endregion

		/// <summary>
		/// For all elements, an action is applied.
		/// </summary>
		/// <param name="action">The action to be applied.</param>
		public void ForEach( Action<T> action )
		{
			if( action == null )
			{
				throw new ArgumentNullException( "action" );
			}

			ForEach( action, this );
		}

		/// <summary>
		/// For all elements in a group, an action is applied.
		/// </summary>
		/// <param name="action">The action to be applied.</param>
		/// <param name="group">The group in focus.</param>
		private void ForEach( Action<T> action, TaggableGroup<T> group )
		{
			if( group.m_SimpleElements != null )
			{
				foreach( T element in group.m_SimpleElements )
				{
					action( element );
				}
			}

			if( group.m_SubGroups != null )
			{
				foreach( TaggableGroup<T> subGroup in group.m_SubGroups )
				{
					ForEach( action, subGroup );
				}
			}
		}

		public void RemoveElementFromGroupAndSubgroups( Func<T, bool> removePredicate )
		{
			// Assumes m_SimpleElements is non-null. The index steps back after each removal so
			// adjacent matches are not skipped.
			for( int i = 0; i < this.m_SimpleElements.Count; i++ )
			{
				if( removePredicate( this.m_SimpleElements[i] ) )
				{
					this.m_SimpleElements.RemoveAt( i );
					i--;
				}
			}

			if( this.m_SubGroups != null && this.m_SubGroups.Count > 0 )
			{
				foreach( TaggableGroup<T> subGroup in this.m_SubGroups )
				{
					subGroup.RemoveElementFromGroupAndSubgroups( removePredicate );
				}
			}
		}

		/// <summary>
		/// Allows to merge user/role tag with NSv7-specific 'URI://domain' - implicit part of permission. 
		/// If user/role is not a member of any domain, no merging is needed. 
		/// </summary>
		public void SetImplicitDomainFunc( Func<string> getImplicitDomain )
		{
			if( m_Tags != null )
			{
				foreach( ITag t in m_Tags )
				{
					// Only PermissionCollectionTag instances on this group receive the function.
					// Subgroups and elements are not visited.
					if( t is RALROVO.Core.Access.Control.PermissionCollectionTag )
					{
						( t as RALROVO.Core.Access.Control.PermissionCollectionTag ).SetImplicitDomainFunc( getImplicitDomain );
					}
				}
			}
		}

		/// <summary>
		/// Clears all content of group.
		/// </summary>
		public void Clear()
		{
			// Tag and subgroup lists can be null, so the null-conditional operator avoids
			// throwing. The group itself stays usable.
			m_SimpleElements?.Clear();
			m_SubGroups?.Clear();
			m_Tags?.Clear();
		}
	}
}
