/*
 * Defines two change results: one for a single project's data, tagged "projectData" with a version
 * and project id, and one for the project list as a whole.
 */
using System;

using RALROVO.Core.Persistence.Serialization;

using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Shared.Data
{
[SerializationGuid("3B8C3C1C-E0FF-41B1-AA29-2ECDF4764B96")]
public sealed class ResultProjectDataChange : ResultWithProjIdAbstractChange
{
  public ResultProjectDataChange() : base( "projectData" )
  {
  }
  public ResultProjectDataChange( string version, Guid projectId ) : base( "projectData", version, projectId )
  {
  }
}

[SerializationGuid("911BF4B3-DF2A-474D-8241-91935D18DA2B")]
public sealed class ResultProjectsChange : ResultAbstractChange
{
  public ResultProjectsChange() : base( "projects" )
  {
  }
  public ResultProjectsChange( string version ) : base( "projects", version )
  {
  }
}
}
