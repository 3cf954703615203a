/*
 * Abstract base for data point cores. Each subclass fixes a CORE_CLASS and may extend the empty
 * serialization hooks, calling the base version first. TypeId is read from the SerializationGuid
 * attribute of the runtime type, so each attributed subclass reports its own identifier.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
	public abstract class DPCore : IRalrovoSerializable
	{
		public enum CORE_CLASS
		{
			CC_UNKNOWN = 0,
			CC_TECH = 1,
			CC_HEAD = 2,
			CC_DEFINITION = 3,
			CC_SCHEM = 10,
			CC_RC_ANALOG_IN = 30,
			CC_RC_ANALOG_OUT = 31,
			CC_RC_DIGITAL_IN = 50,
			CC_RC_DIGITAL_OUT = 51,
			CC_TIME_PROG = 100,
			CC_REGTIME = 150,
			CC_SCRIPT = 200,
			CC_USER = 500
		}
		public abstract CORE_CLASS CoreClass
		{
			get;
		}

		public virtual string DefaultName => "core";
		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public virtual void ReadFrom(IReader reader)
		{
		}

		public virtual void WriteTo(IWriter writer)
		{
		}
	}
}
