/*
 * Describes a text sink that takes appended strings or single characters and creates an
 * HttpContent.
 */
using System.Net.Http;

namespace RALROVO.Db.Server.Shared.RawApi;

public interface IContent
{
    HttpContent CreateHttpContent();

    void Append(string text);
    void Append(char ch);
}
