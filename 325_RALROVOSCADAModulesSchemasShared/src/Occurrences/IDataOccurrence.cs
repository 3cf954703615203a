/*
 * Contract for a serializable occurrence whose DataId Guid is marked for JSON serialization.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Occurrences
{
  public interface IDataOccurrence : IRalrovoSerializable
  {
    [RALROVO_JsonSerializable]
    Guid DataId { get; set; }
  }
}
