/*
 * Defines test blueprints, registers them, and builds the task engine in a service collection. The
 * tests then check completion, failure with rollback, a failing child, cancellation, the running
 * and queue limits, and restoring stored tasks at Initialize. Each task gets a Job as its
 * parameter, and the test keeps that same Job, so it can open gates, inject exceptions, and read
 * the counters and rollback log while tasks run. TasksPersistenceTests reuses StartEngine.
 */
using System.Collections.Concurrent;
using Daldario.Viis.Tasks.Core;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Exceptions;
using Daldario.Viis.Tasks.Interfaces.Extensions;
using Daldario.Viis.Tasks.Interfaces.Persistence;
using Daldario.VIIS.Logging;
using ErrorResponse;
using Microsoft.Extensions.DependencyInjection;
using Persistence.NHibernateDatabase.Tasks;
using ViisLaService;
using Xunit;

namespace IntegrationServer.Tests.Tasks;

/// <summary>What a test task does; handed to it as its parameter and shared by tasks that run together.</summary>
public class Job
{
    /// <summary>
    /// When set, the task waits on it, so a test can hold tasks Running until it calls SetResult or
    /// cancels them.
    /// </summary>
    public TaskCompletionSource Gate { get; init; }
    /// <summary>
    /// Thrown after any gate opens, which makes the task fail.
    /// </summary>
    public Exception Throw { get; init; }
    /// <summary>
    /// Holds rollback info in the order the rollbacks ran; a concurrent queue is used because tasks
    /// sharing a Job may log at the same time.
    /// </summary>
    public ConcurrentQueue<string> Log { get; } = new();
    /// <summary>
    /// These are fields so Interlocked can take them by ref. Started counts invocations, Running
    /// counts tasks now inside InvokeAsyncCore, and MaxRunning holds the highest Running seen.
    /// </summary>
    public int Started, Running, MaxRunning;
}

// Blueprints defined in the test stand for the real ones of Daldario.Virtualization.MultiTenancy.Core, Daldario.Virtualization3.Core and ProtectionPeriods.
public class JobBlueprint : TaskBlueprintBase<Job, string, string>
{
    protected override async Task<string> InvokeAsyncCore(TaskExecutionToken<Job, string> token)
    {
        var job = token.Parameter;
        // Rollback info is set before any wait or throw, so a failed or cancelled task has "undo
        // <id>" to roll back with.
        token.SetRollbackInfo("undo " + token.TaskInfo.Id);
        Interlocked.Increment(ref job.Started);
        int running = Interlocked.Increment(ref job.Running);
        // Comparing and then writing MaxRunning is not atomic, so it is done under the Job's lock.
        // For example, two tasks that see running 1 and 2 leave MaxRunning at 2 in either order.
        lock (job)
        {
            job.MaxRunning = Math.Max(job.MaxRunning, running);
        }

        try
        {
            if (job.Gate != null)
            {
                // Passing the cancellation token ends the wait with OperationCanceledException
                // when the task is cancelled, which is how a cancelled task leaves the gate.
                await job.Gate.Task.WaitAsync(token.CancellationToken);
            }

            if (job.Throw != null)
            {
                throw job.Throw;
            }

            return "done";
        }
        finally
        {
            // Decrementing in finally lowers Running on completion, on a throw and on cancellation
            // alike.
            Interlocked.Decrement(ref job.Running);
        }
    }

    /// <summary>
    /// Takes the string stored by SetRollbackInfo and records it in the parameter's Log, where
    /// tests expect "undo " followed by the task id.
    /// </summary>
    protected override Task PerformRollbackAsyncCore(TaskRollbackToken<string> token)
    {
        ((Job)token.TaskInfo.Parameter).Log.Enqueue(token.RollbackInfo);
        return Task.CompletedTask;
    }
}

/// <summary>
/// Rolls a stage back by recording its reported info in the parameter's Log. StageB inherits this,
/// so the two stages differ only in the info text.
/// </summary>
public class StageA(IComponentLogger logger) : TaskStageBlueprintBase<string>(logger)
{
    protected override Task RollbackAsyncCore(ITaskToken taskToken, string info)
    {
        ((Job)taskToken.TaskInfo.Parameter).Log.Enqueue(info);
        return Task.CompletedTask;
    }
}

public class StageB(IComponentLogger logger) : StageA(logger);

public class StagedBlueprint : StagedTaskBlueprintBase<Job, string>
{
    /// <summary>
    /// Registers the stage types under the names A and B; the base receives the instantiator that
    /// creates them.
    /// </summary>
    public StagedBlueprint(ITaskStageBlueprintInstantiator instantiator, IComponentLogger logger) : base(instantiator, logger)
    {
        RegisterStage<StageA>("A");
        RegisterStage<StageB>("B");
    }

    protected override Task<string> InvokeAsyncCore(StagedTaskExecutionToken<Job> token)
    {
        // Reports stage A and then stage B before failing, and the test expects the rollback to
        // run in reverse: "undo B" then "undo A".
        token.ReportStage<StageA, string>("undo A");
        token.ReportStage<StageB, string>("undo B");
        // A TaskFailedException carries its own error code, and the test expects
        // DEPLOY_UnknownProblem on the failed task.
        throw new TaskFailedException(ErrorCode.DEPLOY_UnknownProblem);
    }
}

public class ParentBlueprint(ITaskManager taskManager) : TaskBlueprintBase<Job, string, string>
{
    protected override async Task<string> InvokeAsyncCore(TaskExecutionToken<Job, string> token)
    {
        // The child shares the parent's Job and is given the parent's id, which puts it in the
        // parent's ChildTasks.
        var child = taskManager.StartTask<JobBlueprint>(TaskAccessPolicy.NoRestrictions, token.Parameter, token.TaskInfo.Id);
        await taskManager.WaitForCompletionAsync(child.Id);
        // Returns normally even when the child failed; the test still expects the engine to end
        // the parent Failed with TASK_ChildTasksFailed.
        return "parent done";
    }

    protected override Task PerformRollbackAsyncCore(TaskRollbackToken<string> token) => Task.CompletedTask;
}

public class TestBlueprints : ITaskBlueprintProvider
{
    /// <summary>
    /// Each registration pairs a name and description with the blueprint type, the parameter type
    /// Job, the result type and the rollback info type. For the staged blueprint the rollback info
    /// type is StagedTaskRollbackInfo.
    /// </summary>
    public TaskBlueprintRegistration[] GetBlueprints() =>
    [
        new("Job", "test job", typeof(JobBlueprint), typeof(Job), typeof(string), typeof(string)),
        new("Staged", "staged test job", typeof(StagedBlueprint), typeof(Job), typeof(string), typeof(StagedTaskRollbackInfo)),
        new("Parent", "parent test job", typeof(ParentBlueprint), typeof(Job), typeof(string), typeof(string)),
    ];
}

public class TaskEngineTests
{
    /// <summary>Joins the engine as ViisLaService's ServiceExtensions (AddTaskBlueprint, AddTasks) and Startup do.</summary>
    internal static ITaskManager StartEngine(uint maxRunning = 15, uint maxQueued = 1000, ITasksDataProvider storage = null,
        NHibernate.ISessionFactory database = null)
    {
        var services = new ServiceCollection();
        services.AddSingleton(ComponentLogger.CreateEmptyLogger());
        services.AddTaskBlueprint();
        services.AddSingleton<ITaskBlueprintProvider, TestBlueprints>();
        services.AddTransient<JobBlueprint>().AddTransient<StagedBlueprint>().AddTransient<ParentBlueprint>();
        services.AddTransient<StageA>().AddTransient<StageB>();
        // ViisLaService registers Persistence.NHibernateDatabase.Tasks's TasksDataProvider over the main database; without one, Daldario.Viis.Tasks.Interfaces's StubTaskStorage keeps nothing.
        if (database != null)
        {
            // With a session factory, tasks are stored through TasksDataProvider in that database,
            // as TasksPersistenceTests needs.
            services.AddSingleton(database).AddSingleton<ITasksDataProvider, TasksDataProvider>();
        }
        else
        {
            // The declared type ITasksDataProvider becomes the service type, so a StoredTasks
            // passed by a test takes the place of the StubTaskStorage default.
            services.AddSingleton(storage ?? new StubTaskStorage());
        }

        services.AddSingleton(s => new TaskManager(s.GetRequiredService<ITaskBlueprintContainer>(),
            s.GetRequiredService<ServiceProviderBlueprintInstantiator>(), s.GetRequiredService<ITasksDataProvider>(),
            s.GetRequiredService<IComponentLogger>(), maxRunning, maxQueued, true, TimeSpan.FromHours(1), TimeSpan.FromHours(1)));
        // ITaskManager resolves to the same TaskManager singleton rather than creating a second
        // instance.
        services.AddSingleton<ITaskManager>(s => s.GetRequiredService<TaskManager>());
        var provider = services.BuildServiceProvider();
        // The blueprint container is initialized before the manager's Initialize, which restores
        // stored tasks and rolls back interrupted ones through these blueprints.
        provider.GetRequiredService<ITaskBlueprintContainer>().Initialize();
        var taskManager = provider.GetRequiredService<ITaskManager>();
        taskManager.Initialize();
        return taskManager;
    }

    private static async Task<TaskInfo> Finished(ITaskManager taskManager, string id)
    {
        // The 20-second limit makes a hung task fail the test with a TimeoutException instead of
        // blocking it.
        await taskManager.WaitForCompletionAsync(id).WaitAsync(TimeSpan.FromSeconds(20));
        return taskManager.GetTask(id);
    }

    [Fact]
    public async Task TaskRunsToCompletedAndItsResultIsReadThroughTheManager()
    {
        var taskManager = StartEngine();
        var info = taskManager.StartTask<JobBlueprint>(TaskAccessPolicy.NoRestrictions, new Job());

        var done = await Finished(taskManager, info.Id);
        Assert.Equal(TaskState.Completed, done.State);
        Assert.Equal("done", done.Result);
        // Progress is expected to reach 100 on completion, even though JobBlueprint never reports
        // any.
        Assert.Equal(100, done.Progress);
        Assert.NotNull(done.StartTime);
        Assert.Null(done.ErrorInfo);
    }

    [Fact]
    public async Task ThrowingTaskRollsBackAndEndsFailedWithItsError()
    {
        var taskManager = StartEngine();
        var job = new Job { Throw = new InvalidOperationException("boom") };
        var plain = taskManager.StartTask<JobBlueprint>(TaskAccessPolicy.NoRestrictions, job);
        var stagedJob = new Job();
        var staged = taskManager.StartTask<StagedBlueprint>(TaskAccessPolicy.NoRestrictions, stagedJob);

        var failed = await Finished(taskManager, plain.Id);
        Assert.Equal(TaskState.Failed, failed.State);
        // An exception that is not a TaskFailedException ends the task as TASK_InternalError, and
        // the rollback still runs with the stored info.
        Assert.Equal(nameof(ErrorCode.TASK_InternalError), failed.ErrorInfo.Code);
        Assert.Equal(["undo " + plain.Id], job.Log);

        var stagedFailed = await Finished(taskManager, staged.Id);
        Assert.Equal(TaskState.Failed, stagedFailed.State);
        Assert.Equal(nameof(ErrorCode.DEPLOY_UnknownProblem), stagedFailed.ErrorInfo.Code);
        Assert.Equal(["undo B", "undo A"], stagedJob.Log);
    }

    [Fact]
    public async Task ParentWhoseChildFailedEndsWithTheChildFailedError()
    {
        var taskManager = StartEngine();
        var job = new Job { Throw = new InvalidOperationException("child fails") };
        var parent = taskManager.StartTask<ParentBlueprint>(TaskAccessPolicy.NoRestrictions, job);

        var failed = await Finished(taskManager, parent.Id);
        Assert.Equal(TaskState.Failed, failed.State);
        Assert.Equal(nameof(ErrorCode.TASK_ChildTasksFailed), failed.ErrorInfo.Code);
        Assert.Equal(TaskState.Failed, Assert.Single(failed.ChildTasks).State);
    }

    [Fact]
    public async Task CancelledTaskRollsBackAndEndsCancelled()
    {
        var taskManager = StartEngine();
        var job = new Job { Gate = new TaskCompletionSource() };
        var info = taskManager.StartTask<JobBlueprint>(TaskAccessPolicy.NoRestrictions, job);
        // Cancelling only once the task is inside the gate wait makes this a test of a Running
        // task, not a queued one.
        Poll.Until(() => job.Running == 1);

        await taskManager.CancelTaskAsync(info.Id);

        var cancelled = taskManager.GetTask(info.Id);
        Assert.Equal(TaskState.Cancelled, cancelled.State);
        // A cancelled task keeps no error info, unlike a failed one.
        Assert.Null(cancelled.ErrorInfo);
        Assert.Equal(["undo " + info.Id], job.Log);
    }

    [Fact]
    public async Task QueueLimitRefusesNewTasksAndRunningLimitHoldsTheRestQueued()
    {
        // With two running slots and one queued slot, both gated tasks hold the running slots, the
        // third task waits Queued, and a fourth is refused.
        var taskManager = StartEngine(maxRunning: 2, maxQueued: 1);
        var job = new Job { Gate = new TaskCompletionSource() };
        var running = new[]
        {
            taskManager.StartTask<JobBlueprint>(TaskAccessPolicy.NoRestrictions, job),
            taskManager.StartTask<JobBlueprint>(TaskAccessPolicy.NoRestrictions, job),
        };
        var queued = taskManager.StartTask<JobBlueprint>(TaskAccessPolicy.NoRestrictions, job);
        Assert.Equal(TaskState.Queued, queued.State);
        Assert.Throws<QueuedTasksNumberLimitReachedException>(
            () => taskManager.CreateTask<JobBlueprint>(TaskAccessPolicy.NoRestrictions, job));

        // A queued task is cancelled at once and the scheduler skips it when a slot frees.
        await taskManager.CancelTaskAsync(queued.Id);
        Assert.Equal(TaskState.Cancelled, taskManager.GetTask(queued.Id).State);

        // Both running tasks must be inside the gate before it opens, so the counters count them.
        Poll.Until(() => job.Running == 2);
        job.Gate.SetResult();
        foreach (var info in running)
        {
            Assert.Equal(TaskState.Completed, (await Finished(taskManager, info.Id)).State);
        }

        // Started equal to 2 shows the cancelled queued task never ran once the slots freed, and
        // MaxRunning equal to 2 shows the limit held.
        Assert.Equal(2, job.MaxRunning);
        Assert.Equal(2, job.Started);
        Assert.Equal(TaskState.Cancelled, taskManager.GetTask(queued.Id).State);
    }

    /// <summary>
    /// Persistence.NHibernateDatabase.Tasks's TasksDataProvider keeps no task parameters (TasksPersistenceTests goes through it), and StubTaskStorage
    /// keeps nothing; this small stand-in of the Daldario.Viis.Tasks.Interfaces interface hands over stored tasks with their parameters.
    /// </summary>
    private class StoredTasks(params PersistentTaskInfo[] tasks) : StubTaskStorage, ITasksDataProvider
    {
        /// <summary>
        /// Listing ITasksDataProvider again lets this explicit GetTasks replace the interface
        /// mapping, while every other member still comes from StubTaskStorage.
        /// </summary>
        PersistentTaskInfo[] ITasksDataProvider.GetTasks() => tasks;
    }

    /// <summary>
    /// Builds a stored task of the "Job" blueprint with the given state and Job, plus an optional
    /// parent, rollback info, result and error.
    /// </summary>
    private static PersistentTaskInfo Stored(string id, TaskState state, Job job, string parentId = null,
        object rollbackInfo = null, object result = null, PersistentTaskErrorInfo errorInfo = null) =>
        new(id, "Job", state, parentId, TaskAccessPolicy.NoRestrictions, job, null, 0, rollbackInfo, result, [],
            errorInfo, DateTimeOffset.UtcNow, DateTimeOffset.UtcNow, DateTimeOffset.UtcNow, null, TimeSpan.FromHours(1));

    [Fact]
    public async Task InitializeRestoresStoredTasksAndRollsBackInterruptedOnes()
    {
        var job = new Job();
        // The child task points at "completed" through its parentId.
        var taskManager = StartEngine(storage: new StoredTasks(
            Stored("running", TaskState.Running, job, rollbackInfo: "undo running"),
            Stored("completed", TaskState.Completed, job, result: "done"),
            Stored("child", TaskState.Completed, job, parentId: "completed"),
            Stored("failed", TaskState.Failed, job, errorInfo: new PersistentTaskErrorInfo("DEPLOY_UnknownProblem", "title", "detail"))));

        // The task stored as Running is rolled back with its stored info after Initialize, so the
        // test waits for it to end Failed with TASK_InterruptedError.
        var interrupted = await Finished(taskManager, "running");
        Assert.Equal(TaskState.Failed, interrupted.State);
        Assert.Equal(nameof(ErrorCode.TASK_InterruptedError), interrupted.ErrorInfo.Code);
        Assert.Equal(["undo running"], job.Log);

        var completed = taskManager.GetTask("completed");
        Assert.Equal(TaskState.Completed, completed.State);
        Assert.Equal("done", completed.Result);
        Assert.Equal("child", Assert.Single(completed.ChildTasks).Id);

        var failed = taskManager.GetTask("failed");
        Assert.Equal(TaskState.Failed, failed.State);
        // The stored error comes back with its title intact.
        Assert.Equal("title", failed.ErrorInfo.Title);
    }
}
