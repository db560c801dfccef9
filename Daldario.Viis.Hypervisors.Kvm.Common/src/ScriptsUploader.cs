namespace Daldario.Viis.Hypervisors.Kvm.Common;

using System.Collections.ObjectModel;

using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Kvm.Common.DataUploading;
using Daldario.Viis.Hypervisors.Kvm.Common.DataUploading.Policies;
using Daldario.Viis.Hypervisors.Kvm.Common.DataUploading.Policies.Interfaces;
using Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;

using VIIS.Logging;

/// <summary>
/// Provides possibility to upload scripts onto the KVM cluster host.
/// </summary>
public static class ScriptsUploader
{
    /// <summary>
    /// Uploads specified script to the given directory.
    /// </summary>
    /// <param name="scriptDeclaration">
    /// The script to upload.
    /// </param>
    /// <param name="targetDirectoryPath">
    /// The directory UNIX path.
    /// </param>
    /// <param name="activeKvmSession">
    /// The active KVM session object.
    /// </param>
    /// <returns>
    /// The full UNIX path of the uploaded script.
    /// </returns>
    public static UnixPath UploadScript(IScriptDeclaration scriptDeclaration, UnixPath targetDirectoryPath, ActiveKvmSessionBase activeKvmSession)
    {
        // Runs the whole upload job for the single script and its dependencies, blocking until it
        // ends, and throws if any step failed. Failures go to an empty logger, so the exception is
        // the only signal the caller gets.
        UploadScripts(new[] {scriptDeclaration}, targetDirectoryPath, activeKvmSession)
            .WaitCompletion()
            .LogAndThrowIfFailed(ComponentLogger.CreateEmptyLogger());

        // The path is built from the same directory and file name that the upload used, so it
        // points at the file that was just written.
        return UnixPath.Combine(targetDirectoryPath, scriptDeclaration.ScriptFileName);
    }

    /// <summary>
    /// Uploads specified scripts and all their dependencies to the given directory.
    /// </summary>
    /// <param name="scriptDeclarations">
    /// The scripts to upload.
    /// </param>
    /// <param name="targetDirectoryPath">
    /// The directory UNIX path.
    /// </param>
    /// <param name="activeKvmSession">
    /// The active KVM session object.
    /// </param>
    /// <returns>
    /// The <see cref="IJob"/> instance.
    /// </returns>
    public static IJob UploadScripts(IEnumerable<IScriptDeclaration> scriptDeclarations, UnixPath targetDirectoryPath, ActiveKvmSessionBase activeKvmSession)
        => activeKvmSession.ExecuteViaSsh(connectedSshClient => UploadScripts(scriptDeclarations, targetDirectoryPath, activeKvmSession.SessionRootDirectory, connectedSshClient));

    /// <summary>
    /// Uploads specified scripts and all their dependencies to the given directory.
    /// </summary>
    /// <param name="scriptDeclarations">
    /// The scripts to upload.
    /// </param>
    /// <param name="targetDirectoryPath">
    /// The directory UNIX path.
    /// </param>
    /// <param name="intermediateUploadingDirectoryPath">
    /// The directory existing on the remote side where the temp file will be stored before uploading to the final directory.
    /// </param>
    /// <param name="connectedSshClient">
    /// The connected SSH client.
    /// </param>
    /// <returns>
    /// The <see cref="IJob"/> instance.
    /// </returns>
    public static IJob UploadScripts(IEnumerable<IScriptDeclaration> scriptDeclarations, UnixPath targetDirectoryPath, UnixPath intermediateUploadingDirectoryPath, Unix.Ssh.Common.ISshClient connectedSshClient)
    {
        // Dependencies are gathered recursively and deduplicated by file name. A script shared by
        // several roots is therefore uploaded and granted permissions only once.
        var scriptsToUpload = ExtractInvolvedScriptDeclarations(scriptDeclarations);

        // Each upload is deferred in a startable job and runs only when the sequence processor
        // starts it. Scripts get Unix line endings and have their comments stripped on the way.
        var uploadingFilesJobs = scriptsToUpload
            .Select(scriptDeclaration => new StartableJob(
                $"Script file {scriptDeclaration.ScriptFileName} uploading",
                () => DataUploader.Upload(
                    scriptDeclaration.OpenContentStream,
                    UnixPath.Combine(targetDirectoryPath, scriptDeclaration.ScriptFileName),
                    intermediateUploadingDirectoryPath,
                    connectedSshClient,
                    new IDataStreamPolicy[]
                    {
                        UnixLineEndingsPolicy.Get(),
                        UnixShellScriptCommentsEliminationPolicy.Get()
                    })));

        // This runs after every upload job, because the files must exist on the remote side before
        // their permissions can be changed.
        var grantingExecutionPermissionsJob = TaskJob.CreateNew(
            "Granting user execution permissions",
            (_, _) => scriptsToUpload.ForEach(scriptDeclaration =>
                RemoteFileAccessManager.SetReadExecutePermissionsToEveryone(
                    UnixPath.Combine(targetDirectoryPath, scriptDeclaration.ScriptFileName),
                    connectedSshClient)));

        // The permissions job is appended last, and this order is relied on by the step above.
        var uploadingFilesWithGrantingPermissionsJob = uploadingFilesJobs.Append<IStartableJob>(grantingExecutionPermissionsJob);

        return SimplifiedJobSequenceProcessor.StartNew(uploadingFilesWithGrantingPermissionsJob);
    }

    private static ReadOnlyCollection<IScriptDeclaration> ExtractInvolvedScriptDeclarations(IEnumerable<IScriptDeclaration> rootScriptDeclarations)
    {
        // The comparer treats two declarations with the same file name as equal. Distinct scripts
        // that share a file name would collapse into one, and only the first one seen would be
        // kept.
        var scriptDeclarationsResult = new HashSet<IScriptDeclaration>(new ScriptDeclarationsComparer());
        AddInvolvedScriptDeclarationsWithDependencies(rootScriptDeclarations, scriptDeclarationsResult);
        return scriptDeclarationsResult.ToReadOnlyCollection();
    }

    private static void AddInvolvedScriptDeclarationsWithDependencies(IEnumerable<IScriptDeclaration> scriptDeclarations, HashSet<IScriptDeclaration> scriptDeclarationsResult)
    {
        foreach (var scriptDeclaration in scriptDeclarations)
        {
            // Recursion goes on only when Add returns true, so an already-seen script is not
            // walked again. This also ends dependency cycles instead of recursing without limit.
            if (scriptDeclarationsResult.Add(scriptDeclaration))
            {
                AddInvolvedScriptDeclarationsWithDependencies(scriptDeclaration.Dependencies, scriptDeclarationsResult);
            }
        }
    }
}
