/*
 * Holds a key/value pair plus a flag telling whether the pair is a key, kept through three static
 * property definitions for the DbKeyParameters item rather than in fields. The three-argument
 * constructor writes each value into this instance through its definition's Set call; the
 * parameterless one leaves them unset.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
	using RALROVO.ApplicationModel.Infrastructure;
	using RALROVO.ApplicationModel.Infrastructure.Document;
	using RALROVO.ApplicationModel.Infrastructure.Compatibility;
	using RALROVO.ApplicationModel.Infrastructure.Undo;
	using RALROVO.SharkPLC.IDE.Definitions.Navigation;

	public sealed class DbKeyParameters
	{
		#region Constructors

		public DbKeyParameters()
		{
		}

		public DbKeyParameters(string key, string value, bool isKey) : this()
		{
			Key.Set(this, key);
			Value.Set(this, value);
			IsKey.Set(this, isKey);
		}
		#endregion

		#region Properties

		/// <summary>
		/// The definitions are static, so one set serves every instance, while each value is stored
		/// per instance through Set.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(DbKeyParameters))]
		public static readonly PropertyDefinitionBase<string> Key = PropertyDefinitions.DefineSimple<string>("DbKeyParameters.Key");

		[ItemDefinition]
		[Definition(typeof(DbKeyParameters))]
		public static readonly PropertyDefinitionBase<string> Value = PropertyDefinitions.DefineSimple<string>("DbKeyParameters.Value");

		[ItemDefinition]
		[Definition(typeof(DbKeyParameters))]
		public static readonly PropertyDefinitionBase<bool> IsKey = PropertyDefinitions.DefineSimple<bool>("DbKeyParameters.IsKey");
		#endregion		
	}
}
