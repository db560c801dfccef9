/*
 * Checks that the certificate manager's English strings load and format, and that an unknown
 * language code throws. Then checks that a periodic task started with a 20 ms period runs at least
 * three times and stops once cancelled.
 */
using Daldario.VIIS.Logging;
using Daldario.VIIS.Utils;
using Xunit;

namespace IntegrationServer.Tests.Foundation;

public class LocalizationAndPeriodicTaskTests
{
    [Fact]
    public void CertificateManagerStringsLoadForEnglish()
    {
        certificate_manager.Resources.Strings.LocalizationStrings.Initialize("en");

        Assert.Equal("The operating system 'Plan 9' is not supported.",
            certificate_manager.Resources.Strings.LocalizationStrings.GetString_CurrentOsNotSupported("Plan 9"));
        Assert.Throws<Exception>(() => certificate_manager.Resources.Strings.LocalizationStrings.Initialize("xx"));
    }

    [Fact]
    public async Task PeriodicTaskRunsRepeatedlyUntilCancelled()
    {
        var runs = 0;
        using var cancellation = new CancellationTokenSource();

        var task = StaticPeriodicTask.RunThenWait(() => Interlocked.Increment(ref runs), TimeSpan.FromMilliseconds(20),
            cancellation.Token, ComponentLogger.CreateEmptyLogger());
        Poll.Until(() => Volatile.Read(ref runs) >= 3);

        cancellation.Cancel();
        await task.WaitAsync(TimeSpan.FromSeconds(5));
        // Counted after the task has ended; the 100 ms wait spans five periods, so a run still
        // scheduled would show.
        var runsAfterStop = runs;
        await Task.Delay(100);

        Assert.Equal(runsAfterStop, runs);
    }
}
