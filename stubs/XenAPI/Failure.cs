// Stand-in for the XenAPI client library (not served by any registry): the error a host answers with.
namespace XenAPI;

public class Failure : Exception
{
    public Failure(string[] errorDescription)
        : base(string.Join(" ", errorDescription))
    {
        ErrorDescription = errorDescription.ToList();
    }

    public List<string> ErrorDescription { get; }
}
