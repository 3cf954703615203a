/*
 * Table control that keeps no fields and leaves reading and writing to Control; its TypeId is the
 * Guid GetTypeGuid returns for the runtime type.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("d22f2f34-bb3f-446c-8303-37426741aa69")]
	public class Table : Control
	{
		public Table()
		{
		}

		public override string DefaultName
		{
			get
			{
				return "table";
			}
		}

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }
	}
}
