/*
 * Holds one authentication credential: its type, validity window, nested auth data, login-policy
 * flags and last-use timestamps, plus four raw byte arrays that have no key in AuthInfoKeys. The
 * constructor places some keys in the base class's read-only and write-only key sets. Equals and
 * GetHashCode extend the base versions so that the four arrays count by content, not by reference.
 */
using System;
using System.Collections;

namespace RALROVO.Domain2.Shared.DataModel
{
	public class AuthInfo: KVDataBase<AuthInfo, AuthInfo.AuthInfoKeys>
	{
		public enum AuthInfoKeys
		{
			Guid,
			Type,
			ValidTo,
			ValidFrom,
			
			AuthData,
			OldAuthData,
			
			ExpireIn,
			ChangeAfter1stLogin,
			ChangeDataDisabled,
			LastLogin,
			LastAccess
		}
		
		public enum AuthInfoKeys_Type : uint
		{
			USR_PWD_SERVICE_ACCOUNT = 0x000F4240, // 1 milion
			/// <summary>
			/// USR_PWD resets the count to 0, so USR_PWD_DS1 is 1 and RFID_SIMPLE is 2, far below
			/// the service-account value.
			/// </summary>
			USR_PWD = 0,
			USR_PWD_DS1,
			RFID_SIMPLE,
		}

		/// <summary>
		/// The status per auth type that 366's StoreData.ApiReads policy readers (nothing calls them) return;
		/// no caller names a member, so the two are chosen.
		/// </summary>
		public enum AuthInfoKeys_Status : uint
		{
			ENABLE,
			DISABLE
		}
		public Guid? Guid { get; set; }
		public AuthInfoKeys_Type? Type { get; set; }

		public DateTime? ValidTo { get; set; }
		public DateTime? ValidFrom { get; set; }

		public IKVData AuthData { get; set; }
		public IKVData OldAuthData { get; set; }

		public TimeSpan? ExpireIn { get; set; }
		public bool? ChangeAfter1stLogin { get; set; }
		public bool? ChangeDataDisabled { get; set; }
		
		public DateTime? LastLogin { get; set; }
		public DateTime? LastAccess { get; set; }

		// specific
		public byte[] AuthData1 { get; set; }
		public byte[] AuthData2 { get; set; }
		public byte[] AuthData3 { get; set; }
		public byte[] AuthData4 { get; set; }


		public AuthInfo()
		{
			// AuthData is added to the write-only set, and ValidFrom, ExpireIn, LastLogin and
			// LastAccess to the read-only set.
			m_WriteOnlyKeys.Add(AuthInfoKeys.AuthData);
			m_ReadOnlyKeys.Add(AuthInfoKeys.ValidFrom);
			m_ReadOnlyKeys.Add(AuthInfoKeys.ExpireIn);
			m_ReadOnlyKeys.Add(AuthInfoKeys.LastLogin);
			m_ReadOnlyKeys.Add(AuthInfoKeys.LastAccess);
		}

		/// <summary>
		/// Byte arrays hash by content, so two equal instances with different array objects hash
		/// alike.
		/// </summary>
		public override int GetHashCode()
		{
			// Starts from the base hash and XORs in the content hash of each non-null array; a
			// null array adds nothing.
			int result = base.GetHashCode();

			if (AuthData1 != null)
				result ^= StructuralComparisons.StructuralEqualityComparer.GetHashCode(AuthData1);
			if (AuthData2 != null)
				result ^= StructuralComparisons.StructuralEqualityComparer.GetHashCode(AuthData2);
			if (AuthData3 != null)
				result ^= StructuralComparisons.StructuralEqualityComparer.GetHashCode(AuthData3);
			if (AuthData4 != null)
				result ^= StructuralComparisons.StructuralEqualityComparer.GetHashCode(AuthData4);

			return result;
		}

		public override bool Equals(object obj)
		{
			AuthInfo check = obj as AuthInfo;
			// A null argument or an object of another type is unequal before any field is
			// compared.
			if (check == null)
				return false;

			bool result = true;
			result &= base.Equals(obj);

			// The arrays are compared only when base equality holds. A slot matches when both
			// arrays are null or both hold the same bytes, so a null on one side against an array
			// on the other makes the instances unequal.
			if (result)
			{
				// The structural comparer compares contents, so identical bytes in separate arrays
				// count as equal.
				result &=
					((check.AuthData1 == null && AuthData1 == null) || check.AuthData1 != null && StructuralComparisons.StructuralEqualityComparer.Equals(check.AuthData1, AuthData1)) &&
					((check.AuthData2 == null && AuthData2 == null) || check.AuthData2 != null && StructuralComparisons.StructuralEqualityComparer.Equals(check.AuthData2, AuthData2)) &&
					((check.AuthData3 == null && AuthData3 == null) || check.AuthData3 != null && StructuralComparisons.StructuralEqualityComparer.Equals(check.AuthData3, AuthData3)) &&
					((check.AuthData4 == null && AuthData4 == null) || check.AuthData4 != null && StructuralComparisons.StructuralEqualityComparer.Equals(check.AuthData4, AuthData4));
			}

			return result;
		}
	}
}
