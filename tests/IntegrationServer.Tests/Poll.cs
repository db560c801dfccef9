using Xunit;

namespace IntegrationServer.Tests;

internal static class Poll
{
    /// <summary>
    /// Checks the condition every 50 ms until it holds; fails the test after 30 seconds.
    /// </summary>
    public static void Until(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            Thread.Sleep(50);
        }
    }

    public static void Until(Func<Task<bool>> condition) => Until(() => condition().Result);
}
