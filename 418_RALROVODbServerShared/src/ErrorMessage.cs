/*
 * Holds constant error texts for a duplicate user or username and for a user that still has
 * variables.
 */
using System.ComponentModel.DataAnnotations;

namespace RALROVO.Db.Server.Shared;

public static class ErrorMessage
{
    public const string UserAlreadyExists = "User already exists.";
    public const string UsernameAlreadyExists = "Username already exists.";
    public const string UserHasVariables = "User has variables.";
}
