/*
 * Holds the time, author and comment of a file's latest change, with a one-line log formatter.
 */
using System;
namespace RALROVO.SCADA.Shared.Persistence.Storage
{
  public struct FileChangesResult
  {
    public DateTime? LastFileChangeAt;
    public string LastFileChangeAuthor;
    public string LastFileChangeComment;

    /// <summary>
    /// A null LastFileChangeAt formats as an empty string.
    /// </summary>
    public readonly string ToStringLog()
    {
      return string.Format("LastFileChangeAt: {0}, LastFileChangeAuthor: {1}, LastFileChangeComment: {2}", LastFileChangeAt, LastFileChangeAuthor, LastFileChangeComment);
    }
  }
}
