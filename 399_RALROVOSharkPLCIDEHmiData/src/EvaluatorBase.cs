/*
 * Root of the evaluator hierarchy: it takes TypeId from the SerializationGuid attribute of the
 * runtime type and provides empty ReadFrom and WriteTo, so each subclass can call base first.
 */
using System;

using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	public abstract class EvaluatorBase : IEvaluator, RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
	{

		public abstract string DefaultName { get; }

		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		public virtual void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
		{
		}

		public virtual void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
		{
		}
	}
}
