/*
 * Checks the task engine over TasksDataProvider and the test database. One engine completes a
 * task, fails a second and leaves a third blocked in Running. A second engine on the same database
 * must restore the first two and end the third as interrupted. After one stored task is removed, a
 * third engine finds only the remaining two.
 */
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Extensions;
using Daldario.VIIS.Logging;
using ErrorResponse;
using IntegrationServer.Tests.Persistence;
using Persistence.NHibernateDatabase.Tasks;
using Xunit;

namespace IntegrationServer.Tests.Tasks;

/// <summary>
/// The task engine over Persistence.NHibernateDatabase.Tasks's TasksDataProvider and the test database: a second engine restores what the first stored.
/// </summary>
public sealed class TasksPersistenceTests : IDisposable
{
    /// <summary>
    /// xUnit creates an instance per test, so each test gets its own database, released in Dispose.
    /// </summary>
    private readonly TestDatabase _database = new();

    public void Dispose() => _database.Dispose();

    [Fact]
    public async Task TasksStoredByOneEngineAreRestoredByTheNext()
    {
        var first = TaskEngineTests.StartEngine(database: _database.SessionFactory);
        // The data entry is stored with the task and read back through restored.Data.
        var done = first.StartTask<JobBlueprint>(TaskAccessPolicy.NoRestrictions, new Job(), data: [new("svm", "svm-1")]);
        var failed = first.StartTask<JobBlueprint>(TaskAccessPolicy.NoRestrictions, new Job { Throw = new InvalidOperationException() });
        var gated = new Job { Gate = new TaskCompletionSource() };
        var running = first.StartTask<JobBlueprint>(TaskAccessPolicy.NoRestrictions, gated);
        await first.WaitForCompletionAsync(done.Id).WaitAsync(TimeSpan.FromSeconds(20));
        await first.WaitForCompletionAsync(failed.Id).WaitAsync(TimeSpan.FromSeconds(20));
        // The gated task must be inside its wait before the second engine starts, so that it is
        // stored as Running.
        Poll.Until(() => gated.Running != 0);

        // The first engine is left as a stopped service would leave it: the gated task still Running.
        var second = TaskEngineTests.StartEngine(database: _database.SessionFactory);
        var restored = second.GetTask(done.Id);
        Assert.Equal((TaskState.Completed, "done", "svm-1"), (restored.State, restored.Result, restored.Data.Single().Value));
        Assert.Equal(nameof(ErrorCode.TASK_InternalError), second.GetTask(failed.Id).ErrorInfo.Code);
        await second.WaitForCompletionAsync(running.Id).WaitAsync(TimeSpan.FromSeconds(20));
        Assert.Equal(nameof(ErrorCode.TASK_InterruptedError), second.GetTask(running.Id).ErrorInfo.Code);
        // Releases the first engine's gated task so it does not stay blocked.
        gated.Gate.SetResult();

        var provider = new TasksDataProvider(_database.SessionFactory, null, ComponentLogger.CreateEmptyLogger());
        provider.RemoveTask(done.Id);
        // Three stored tasks minus the removed one leave two.
        Assert.Equal(2, TaskEngineTests.StartEngine(database: _database.SessionFactory).GetTasks().Length);
    }
}
