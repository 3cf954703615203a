/*
 * Internal choice between combining string filters with AND or OR.
 */
namespace RALROVO.Core.StringHelper
{
    internal enum FilterOperation { AND, OR }
}
