using System;

namespace Common
{
    /// <summary>
    /// Masks secrets in text that is about to be logged.
    /// </summary>
    public interface ISensitiveDataRemover
    {
        string FilterUrl(string uri);

        string FilterUrl(Uri uri);

        string FilterHttpHeaders(string text);

        string FilterHttpBody(string text);

        string FilterSshCommand(string text);
    }
}
