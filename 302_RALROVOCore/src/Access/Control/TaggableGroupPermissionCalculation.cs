/*
 * Computes, for one principal, the effective permissions on each object reached through a tree of
 * taggable groups, and checks whether two such trees grant the same rights. Permission tags on
 * each group and each simple element contribute the assignments whose owner matches the principal.
 * These levels are kept on a stack during the recursive walk; for each element, all levels on its
 * path are merged into one entry per object, and an object met again is merged into the same
 * entry. External permissions can be added per object: system ones always, domain ones only when
 * the object's domain matches. CompareRights repeats the calculation for each owner found in the
 * trees and compares the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Collections.Groups;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Extensions;
using RALROVO.Core.Collections;

namespace RALROVO.Core.Access.Control
{
	/// <summary>
	/// Kalkulace prav jednak pro hlavni agendy, tak pro soubory.
	/// </summary>
	public class TaggableGroupPermissionCalculation<T>
		where T : IRalrovoSerializable, Extensibility.ITaggable, IContainerOfObjectWithPermission
	{
		/// <summary>
		/// Walks only the groups, with no loose objects and no external permissions.
		/// </summary>
		public static IDictionary<object, Permissions> CalculateRights(PrincipalBase principal, IEnumerable<TaggableGroup<T>> groups, bool preferDeny, bool includeObjectsWithNoPermissions)
		{
			return CalculateRightsWithExternalDomainRights(principal, null, groups, preferDeny, includeObjectsWithNoPermissions, null, null);
		}

		public static IDictionary<object, Permissions> CalculateRightsWithExternalDomainRights(PrincipalBase principal, IEnumerable<object> objects, IEnumerable<TaggableGroup<T>> groups, bool preferDeny, bool includeObjectsWithNoPermissions, Permissions externalPermissions, Func<Guid, string> getDomainByRootId = null)
		{
			Dictionary<object, Permissions> rightsTable = new Dictionary<object, Permissions>();
			// One stack serves the whole walk. Each AssignPermissions call pops what it pushes, so
			// the stack is empty again between top-level groups and while loose objects are
			// handled.
			Stack<Permissions> permissionLevels = new Stack<Permissions>();

			// zpracovat objekty
			if (objects != null)
				foreach (object objectForPermission in objects)
				{
					// Loose objects are merged against an empty stack, so their entry holds only
					// matching external permissions, or nothing.
					MergePermissionsToRightsTable(objectForPermission, permissionLevels, rightsTable, preferDeny,
						principal,
						externalPermissions, getDomainByRootId);
				}

			// zpracovat skupiny
			foreach (TaggableGroup<T> group in groups)
				AssignPermissions(principal, permissionLevels, rightsTable, group, preferDeny, externalPermissions, getDomainByRootId);

			// An entry that is null or has Count 0 is dropped, for example a loose object with no
			// matching external permission.
			if (!includeObjectsWithNoPermissions)
			{
				// vyhodit z vystupni tabulky objekty bez opravneni
				List<object> removeList = new List<object>();

				foreach (KeyValuePair<object, Permissions> pair in rightsTable)
					if (pair.Value == null || pair.Value.Count == 0)
						removeList.Add(pair.Key);

				foreach (object remove in removeList)
					rightsTable.Remove(remove);
			}

			return rightsTable;
		}

		private static void AssignPermissions(IRalrovoPrincipal principal, Stack<Permissions> accumulatedPermissions, IDictionary<object, Permissions> foundPermissions, TaggableGroup<T> group, bool preferDeny, Permissions externalPermissions = null, Func<Guid, string> getDomainByRootId = null)
		{
			Permissions permissionsOnThisLevel = ExtractPermissionsOnThisLevel(principal, preferDeny, group.Tags);

			// The group's level stays on the stack for all its simple elements and all its
			// subgroups, and is popped at the end, after the recursion.
			accumulatedPermissions.Push(permissionsOnThisLevel);

			foreach (T simpleElement in group.SimpleElements)
			{
				Permissions permissionsOnThisLevelAndSimpleElement = ExtractPermissionsOnThisLevel(principal, preferDeny, simpleElement.Tags);
				// Each element adds its own level on top of the group's, for its own merge only.
				accumulatedPermissions.Push(permissionsOnThisLevelAndSimpleElement);

				MergePermissionsToRightsTable(simpleElement.ObjectWithPermission, accumulatedPermissions,
				 foundPermissions, preferDeny, principal, externalPermissions, getDomainByRootId);

				accumulatedPermissions.Pop();
			}

			foreach (TaggableGroup<T> subGroup in group.SubGroups)
				AssignPermissions(principal, accumulatedPermissions, foundPermissions, subGroup, preferDeny, externalPermissions, getDomainByRootId);

			accumulatedPermissions.Pop();
		}

		/// <summary>
		/// Extrahuje efektivni prava pro uzivatele. Nezavisle na objektu. Jen na konkretnim level.
		/// </summary>
		private static Permissions ExtractPermissionsOnThisLevel(IRalrovoPrincipal principal, bool preferDeny, IEnumerable<Extensibility.ITag> tags)
		{
			Permissions level = new Permissions();

			foreach (Extensibility.ITag tag in tags)
			{
				PermissionCollectionTag permissionTag = tag as PermissionCollectionTag;

				// Je to PermissionTag a obsahuje nejake block nebo permit; nektera z nich se tyka aktualniho uzivatele
				if (permissionTag != null && permissionTag.Assignments != null)
				{
					for (int p = 0; p < permissionTag.Assignments.Count; p++)
					{
						PermissionAssignment assignmentBlock = permissionTag.Assignments[p];

						// Only assignments whose owner IsPermitted for the principal contribute to
						// this level.
						if (assignmentBlock != null && assignmentBlock.PermissionOwner.IsPermitted(principal))
						{
							Permissions.MergePermissions(level, assignmentBlock.Permissions, preferDeny, true);
						}
					}
				}
			}

			return level;
		}

		/// <summary>
		/// Stahne indexem efektivni prava k objektu.
		/// </summary>
		private static void MergePermissionsToRightsTable(object objectForPermission, Stack<Permissions> accumulatedLevelPermissions, IDictionary<object, Permissions> foundPermissions, bool preferDeny, IRalrovoPrincipal principal, Permissions externalPermissions, Func<Guid, string> getDomainByRootId)
		{
			if (objectForPermission != null)
			{
				// Vytvori seznam opravneni organizovanych podle hloubky tagu.
				Permissions[] permissionsOnPath = accumulatedLevelPermissions.ToArray();

				Permissions permissionsToObject = new Permissions();

				for (int p = 0; p < permissionsOnPath.Length; p++)
				{
					Permissions.MergePermissions(permissionsToObject, permissionsOnPath[p], preferDeny, false);
				}

				Permissions indexedPermissions;

				// An object reached from several elements or groups keeps one entry, and later
				// paths merge into it.
				if (foundPermissions.TryGetValue(objectForPermission, out indexedPermissions))
					Permissions.MergePermissions(indexedPermissions, permissionsToObject, preferDeny, false);
				else
				{
					foundPermissions.Add(objectForPermission, permissionsToObject);

					// externí práva se dále mergují do záznamu v tabulce
					indexedPermissions = permissionsToObject;
				}

				// prava (extenalne ziskana)
				Permissions extRights = new Permissions();
				// pokud existuji extra prava, uprav je pro kazdy objekt a pridej zpracovani udaju pro extra prava
				if (externalPermissions != null && externalPermissions.Count > 0 && objectForPermission is IExternalPermissionElement)
				{
					// A null object domain is filled with DefaultDomain, and each permission's
					// domain is filled the same way before the two are compared.
					string objectDomain = ((IExternalPermissionElement)objectForPermission).GetDomain(getDomainByRootId);
					objectDomain = DomainEntityKey.FixDomainOfPersistentEntity(objectDomain);

					foreach (PermissionItem extPerm in externalPermissions)
					{
						// Every item of externalPermissions is read through
						// IExternalPermissionItem; items without info are skipped.
						ExternalPermissionInfo extPermissionInfo = (extPerm as IExternalPermissionItem).ExternalPermissionInfo;

						if (extPermissionInfo != null)
						{
							// nejdriv prochazeni systemovych
							if (extPermissionInfo.PermissionType == ExternalPermissionType.System)
							{
								extRights.Add(extPerm);
								continue;
							}

							// pokud je to klasicke externi opravneni, prochaz ho pouze pokud souhlasi domena
							if (extPermissionInfo.PermissionType == ExternalPermissionType.Domain && DomainEntityKey.DomainsEqualsOfPersistentEntities(extPermissionInfo.Domain, objectDomain))
							{
								extRights.Add(extPerm);
								continue;
							}
						}
					}

					if (extRights.Count > 0)
					{
						// Merged into the same table entry as the tag permissions, with the same
						// preferDeny.
						Permissions.MergePermissions(indexedPermissions, extRights, preferDeny, false);
					}
				}
			}
		}

		/// <summary>
		/// Porovna, jestli ukol budto:
		///		- umoznuje spravne nacist stejna opravneni jako se nactou z listu skupin
		///	nebo
		///	  - vraci pravdu pokud oba parametry obsahuji stejna prava pro stejnou mnozinu uživatelů resp. skupin uživatelů
		/// </summary>
		public static bool CompareRights(IEnumerable<TaggableGroup<T>> x, IEnumerable<TaggableGroup<T>> y, Func<IDictionary<object, Permissions>, object, object> findByKey)
		{
			// These checks sit outside the try, so null trees throw instead of returning false.
			if (x == null) throw new ArgumentNullException("x");
			if (y == null) throw new ArgumentNullException("y");

			// Every exception inside turns into false, including a mismatch signalled by
			// ArgumentException, an exception from findByKey and an unknown owner type.
			try
			{
				// pouzijeme pro pozdejsi porovnani spravnosti skupin
				HashSet<PermissionOwner> owners1 = ExtractPermissionOwners(x);
				HashSet<PermissionOwner> owners2 = ExtractPermissionOwners(y);

				// porovname seznam majitelu
				ComparePermissionOwners_ThrowsIfNotEqual(owners1, owners2);

				foreach (PermissionOwner owner in owners1)
				{
					// Each owner becomes a principal that matches it. A group owner becomes a
					// fixed identity that belongs to that group only. A user owner becomes that
					// identity with no groups. Everyone becomes a fixed identity with no groups.
					SessionLessPrincipal principal;

					switch (owner.Type)
					{
						case PermissionOwnerType.Group:
							// reprezentujeme sebe jako uzivatele, ktery patri do predane skupiny
							principal = new SessionLessPrincipal(
								new Identity("placeholder", "placeholder"),
								Guid.Empty,
								new Group[] { new Group(owner.Name, owner.Domain) },
								null);
							break;

						case PermissionOwnerType.User:
							// reprezentujeme se jako samotnej uzivatel
							principal = new SessionLessPrincipal(
								new Identity(owner.Name, owner.Domain),
								Guid.Empty,
								new Group[0],
								null);
							break;

						case PermissionOwnerType.Everyone:
							// reprezentujeme uzivatele, ktery nepatri do ani 1 skupiny
							principal = new SessionLessPrincipal(
								new Identity("placeholder", "placeholder"),
								Guid.Empty,
								new Group[0],
								null);
							break;

						default:
							throw new ArgumentException("Unknown owner type: " + owner.Type.ToString());
					}

					// Both trees are calculated with deny preferred and empty entries kept, so
					// objects without permissions must match as well.
					var calculatedRights1 = CalculateRights(principal, x, true, true);
					var calculatedRights2 = CalculateRights(principal, y, true, true);

					// porovname Ukly
					if (calculatedRights1.Count != calculatedRights2.Count)
						throw new ArgumentException();

					foreach (var pair in calculatedRights1)
					{
						// findByKey locates the matching key in the second result; null means the
						// object is missing there.
						object key = findByKey(calculatedRights2, pair.Key);

						if (key == null)
							throw new ArgumentException();

						Permissions perm1 = pair.Value;
						Permissions perm2 = calculatedRights2[key];

						if (!Permissions.AreEqual(perm1, perm2))
						{
							throw new ArgumentException();
						}
					}
				}

				return true;
			}
			catch
			{
				return false;
			}
		}

		private static void ComparePermissionOwners_ThrowsIfNotEqual(HashSet<PermissionOwner> permOwnersX, HashSet<PermissionOwner> permOwnersY)
		{
			foreach (PermissionOwner ownerX in permOwnersX)
			{
				// permOwnersY is emptied as owners match, so anything left over exists only in Y;
				// the caller's set is modified.
				if (!permOwnersY.Contains(ownerX))
					throw new ArgumentException();

				permOwnersY.Remove(ownerX);
			}

			if (permOwnersY.Count > 0)
				throw new ArgumentException();
		}

		private static void ExtractPermissionOwners(TaggableGroup<T> group, HashSet<PermissionOwner> owners)
		{
			// When a group's Tags is null, neither its tags nor its subgroups are visited; tags of
			// simple elements are never read here.
			if (group.Tags != null)
			{
				foreach (Extensibility.ITag tag in group.Tags)
				{
					PermissionCollectionTag permissionTag = tag as PermissionCollectionTag;

					if (permissionTag != null && permissionTag.Assignments.Count > 0)
					{
						foreach (PermissionAssignment assignment in permissionTag.Assignments)
						{
							// The HashSet keeps one entry per owner, by PermissionOwner equality.
							owners.Add(assignment.PermissionOwner);
						}
					}

				}

				if (group.SubGroups != null)
				{
					foreach (TaggableGroup<T> subGroup in group.SubGroups)
					{
						ExtractPermissionOwners(subGroup, owners);
					}
				}
			}
		}

		private static HashSet<PermissionOwner> ExtractPermissionOwners(IEnumerable<TaggableGroup<T>> groups)
		{
			HashSet<PermissionOwner> owners = new HashSet<PermissionOwner>();

			foreach (TaggableGroup<T> group in groups)
			{
				ExtractPermissionOwners(group, owners);
			}

			return owners;
		}

		/// <summary>
		/// Stahne jen permission ownery a assignmenty z jedne urovne (a jejich potomku)
		/// 
		/// Ostatni nastavene parametry existujicich assignmentu z potomku ponechava,
		/// stejne deny vlastnost neni mozne nijak ani zjistit, obsahuji-li potomci permissony s deny a tak se ani neresi
		/// </summary>
		private static void ExtractPermissionAssignment(
			TaggableGroup<T> group, 
			Predicate<IEnumerable<T>> simpleElementsFilter,
			Dictionary<string, PermissionAssignment> permissions
		)
		{
			if (group.Tags != null)
			{
				// The filter decides only whether this group's own tags are taken; subgroups are
				// visited either way.
				if (simpleElementsFilter(group.SimpleElements))
					foreach (Extensibility.ITag tag in group.Tags)
					{
						PermissionCollectionTag permissionTag = tag as PermissionCollectionTag;

						if (permissionTag != null && permissionTag.Assignments.Count > 0)
						{
							foreach (PermissionAssignment assignment in permissionTag.Assignments)
							{
								if (assignment.PermissionOwner != null)
								{
									PermissionAssignment sameOwnerAssignment;
									// Assignments are joined by the owner's identification string.
									// The first one found is stored as a copy, and later ones merge
									// into that copy's Permissions object, with deny preferred.
									string key = assignment.PermissionOwner.ToStringIdentification();

									if (permissions.TryGetValue(key, out sameOwnerAssignment))
									{
										Permissions.MergePermissions(sameOwnerAssignment.Permissions, assignment.Permissions, true, true);
									}
									else
									{
										permissions.Add(key, new PermissionAssignment(assignment.PermissionOwner, new Permissions()));
										Permissions.MergePermissions(permissions[key].Permissions, assignment.Permissions, true, true);
									}
								}
							}
						}
					}

				if (group.SubGroups != null)
				{
					foreach (TaggableGroup<T> subGrp in group.SubGroups)
					{
						ExtractPermissionAssignment(subGrp, simpleElementsFilter, permissions);
					}
				}
			}
		}

		public static IList<PermissionAssignment> ExtractPermissionAssignment(
			IEnumerable<TaggableGroup<T>> groups,
			Predicate<IEnumerable<T>> simpleElementsFilter
		)
		{
			var retvals = new List<PermissionAssignment>();

			// A null filter or null groups gives an empty list.
			if (simpleElementsFilter != null && groups != null)
			{
				var permissions = new Dictionary<string, PermissionAssignment>();

				foreach (TaggableGroup<T> group in groups)
				{
					ExtractPermissionAssignment(group, simpleElementsFilter, permissions);
				}

				// The order follows Dictionary enumeration of the owner keys.
				retvals.AddRange(permissions.Values.ToList());
			}

			return retvals;
		}
	}
}
