using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	/// <summary>
	/// Defines the <see cref="EvaluatorBase" />.
	/// </summary>
	public abstract class EvaluatorBase : IEvaluator
	{
		/// <summary>
		/// Gets the DefaultName.
		/// </summary>
		public abstract string DefaultName { get; }

		/// <summary>
		/// Gets the TypeId.
		/// </summary>
		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid( GetType() );

		/// <summary>
		/// The ReadFrom.
		/// </summary>
		/// <param name="reader">The reader<see cref="IReader"/>.</param>
		public virtual void ReadFrom( IReader reader )
		{
		}

		/// <summary>
		/// The WriteTo.
		/// </summary>
		/// <param name="writer">The writer<see cref="IWriter"/>.</param>
		public virtual void WriteTo( IWriter writer )
		{
		}
	}
}
