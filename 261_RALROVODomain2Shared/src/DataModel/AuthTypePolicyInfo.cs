using System;

namespace RALROVO.Domain2.Shared.DataModel
{
	public class AuthTypePolicyInfo : KVDataBase<AuthTypePolicyInfo, AuthTypePolicyInfo.AuthTypePolicyInfoKeys>
	{
		/// <summary>
		/// Integer key used together with AuthType; editing a password may send several entries
		/// with different keys.
		/// </summary>
		public enum AuthTypePolicyInfoKeys : int
		{
			Guid,
			AuthType,
			Key,
			Value
		}
		
		// integerny kluc, ktory je asociovany so zadanym typom autentifikacie 
		// pri editacii hesla mozem zadat viac hodnot s roznymi klucmi
		
		
		public enum AuthTypePolicyInfoKeys_Key : uint
		{
			Period,
			Complexity,
			Length,
			Repetition,
			ExpirationDependency,
		}

		public Guid? Guid { get; set; }
		/// <summary>
		/// Not nullable, so an unset value reads as USR_PWD, which is 0.
		/// </summary>
		public AuthInfo.AuthInfoKeys_Type AuthType { get; set; }
		public AuthTypePolicyInfoKeys_Key? Key { get; set; }
		public int? Value { get; set; }
	}
}
