namespace Daldario.Viis.Hypervisors.Kvm.Common.Scripts;

/// <summary>
/// A script that a connection session to the host uploads and runs.
/// </summary>
public interface IConnectionSessionScriptDeclaration : IScriptDeclaration
{
}

/// <summary>
/// A connection session script whose output is parsed into <typeparamref name="TResult"/>.
/// </summary>
public interface IConnectionSessionScriptDeclaration<out TResult> : IConnectionSessionScriptDeclaration, IScriptDeclaration<TResult>
{
}

/// <summary>
/// A script that a deployment session uploads and runs.
/// </summary>
public interface IDeploymentSessionScriptDeclaration : IScriptDeclaration
{
}

/// <summary>
/// A deployment session script whose output is parsed into <typeparamref name="TResult"/>.
/// </summary>
public interface IDeploymentSessionScriptDeclaration<out TResult> : IDeploymentSessionScriptDeclaration, IScriptDeclaration<TResult>
{
}

/// <summary>
/// A script that a remote mount session uploads and runs to mount and unmount an SVM image.
/// </summary>
public interface IRemoteMountSessionScriptDeclaration : IScriptDeclaration
{
}
