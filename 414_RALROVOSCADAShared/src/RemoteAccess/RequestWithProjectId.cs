/*
 * Base for requests aimed at one project; validation adds a message when the project id is empty.
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract(Name = "requestWithProjectId")]
    public class RequestWithProjectId : RequestBase
    {
        [DataMember(Name = "projId")]
        public Guid ProjectId;

        /// <summary>
        /// The base checks run first, so their messages come before this one. An unset Guid field
        /// reads as Guid.Empty and fails here.
        /// </summary>
        public override void SimpleValidate(string path, SimpleValidator validator)
        {
            base.SimpleValidate(path, validator);
            if (ProjectId == Guid.Empty)
            {
                validator.Add("ProjectId cannot be empty.");
            }
        }
    }
}
