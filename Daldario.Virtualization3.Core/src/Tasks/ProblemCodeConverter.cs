/*
 * Converts a hypervisor-layer ProblemCodes value into the ErrorResponse.ErrorCode attached to a
 * failed task, through one extension method whose switch returns a single code per case. The
 * mapping is many-to-one, so an error code does not always identify the problem code behind it.
 */
using Daldario.Viis.Hypervisors.Core;

namespace Daldario.Virtualization3.Core.Tasks
{
    /// <summary>
    /// Maps platform problem codes to the error codes reported on failed tasks.
    /// </summary>
    public static class ProblemCodeConverter
    {
        /// <summary>
        /// Any code without a case, including ones added later to ProblemCodes, becomes
        /// DEPLOY_UnknownProblem, so new problem codes need a case here to be reported distinctly.
        /// </summary>
        public static ErrorResponse.ErrorCode ToErrorCode(this ProblemCodes problemCode)
        {
            // Every case returns directly, so no case falls through and the order of cases does
            // not change any result; a repeated case label would not compile.
            switch (problemCode)
            {
                // Some problems keep a matching ESVM-prefixed code, while others are reported
                // under a DEPLOY_ code with a different name, as with SvmNameIsAlreadyInUse just
                // below.
                case ProblemCodes.SvmTemplateIsCorrupted:
                    return ErrorResponse.ErrorCode.ESVMTemplateIsCorrupted;
                case ProblemCodes.SvmNameIsAlreadyInUse:
                    return ErrorResponse.ErrorCode.DEPLOY_VirtualMachineWithSuchNameAlreadyExists;
                case ProblemCodes.SvmHardwareIsNotResponding:
                    return ErrorResponse.ErrorCode.ESVMHardwareIsNotResponding;
                case ProblemCodes.SvmNoStorageFound:
                    return ErrorResponse.ErrorCode.DEPLOY_StorageNotFound;
                // SvmNoNetworkFound shares DEPLOY_NetworkNotFound with VirtualNetworkNotFound
                // further down, so ToErrorCode on either value gives the same result and the two
                // cannot be told apart from the reported code.
                case ProblemCodes.SvmNoNetworkFound:
                    return ErrorResponse.ErrorCode.DEPLOY_NetworkNotFound;
                // Creation timeout maps to the image upload timeout code, not a generic timeout.
                case ProblemCodes.SvmTimeoutDuringCreation:
                    return ErrorResponse.ErrorCode.DEPLOY_UploadImageTimeout;
                case ProblemCodes.SvmNoAgentConnection:
                    return ErrorResponse.ErrorCode.DEPLOY_SvmCannotConnectToDaldarioSecurityCenter;
                case ProblemCodes.SvmAgentApiIncompatibility:
                    return ErrorResponse.ErrorCode.ESVMAgentApiIncompatibility;
                case ProblemCodes.SvmNoHardwareAcceleration:
                    return ErrorResponse.ErrorCode.ESVMHardwareAccelerationIsDisabled;
                // A network blocking updates is reported as the update server being unavailable.
                case ProblemCodes.NetworkBlocksTheUpdateServer:
                    return ErrorResponse.ErrorCode.ESVMUpdateServerIsNotAvailable;
                case ProblemCodes.SvmCannotBeDeletedWithoutSnapshot:
                    return ErrorResponse.ErrorCode.ESVMCannotBeDeletedWithoutSnapshot;
                case ProblemCodes.SvmCannotBeDeletedOnError:
                    return ErrorResponse.ErrorCode.ESVMCannotBeDeletedOnError;
                // Unexpected deployment errors are reported as an unknown deployment problem.
                case ProblemCodes.DeployUnexpectedError:
                    return ErrorResponse.ErrorCode.DEPLOY_UnknownProblem;
                case ProblemCodes.NotEnoughHardwareResources:
                    return ErrorResponse.ErrorCode.DEPLOY_InsufficientResources;
                // A template that is unavailable maps to DEPLOY_SvmImageNotFound, while an image
                // missing during validation maps to the separate DEPLOY_SvmImageFileNotFound, so
                // the two stay distinguishable.
                case ProblemCodes.SvmTemplateUnavailable:
                    return ErrorResponse.ErrorCode.DEPLOY_SvmImageNotFound;
                case ProblemCodes.VirtualNetworkNotFound:
                    return ErrorResponse.ErrorCode.DEPLOY_NetworkNotFound;
                case ProblemCodes.InvalidUserInput:
                    return ErrorResponse.ErrorCode.EDeploymentFailedDueToInvalidUserInput;
                case ProblemCodes.CannotDetectCompatibleEntity:
                    return ErrorResponse.ErrorCode.ECannotDetectCompatibleEntity;
                case ProblemCodes.NetworkConnectionError:
                    return ErrorResponse.ErrorCode.DEPLOY_ServerConnectionIsNotEstablished;
                // Platform credential failures and machine credential failures map to separate
                // codes; keep them apart.
                case ProblemCodes.CredentialsAreInvalid:
                    return ErrorResponse.ErrorCode.DEPLOY_HypervisorConnectionUnauthorizedAccess;
                case ProblemCodes.FailedToPowerOnSvm:
                    return ErrorResponse.ErrorCode.DEPLOY_CannotStartVirtualMachine;
                case ProblemCodes.SvmCredentialsAreInvalid:
                    return ErrorResponse.ErrorCode.DEPLOY_SshConnectionAuthentificationFailed;
                case ProblemCodes.InvalidSettingsFile:
                    return ErrorResponse.ErrorCode.EDeploymentInvalidSettingsFile;
                case ProblemCodes.SettingsValidationError:
                    return ErrorResponse.ErrorCode.ESettingValidationError;
                // Each validation problem keeps its own code: missing image file, wrong hash,
                // wrong signature, unsupported image and unavailable compatibility data each map
                // to a different value.
                case ProblemCodes.ValidationImageNotFound:
                    return ErrorResponse.ErrorCode.DEPLOY_SvmImageFileNotFound;
                case ProblemCodes.ValidationIncorrectImageHash:
                    return ErrorResponse.ErrorCode.DEPLOY_SvmImageInvalidFileHash;
                case ProblemCodes.ValidationIncorrectImageSignature:
                    return ErrorResponse.ErrorCode.EValidationIncorrectImageSignature;
                case ProblemCodes.ValidationImageUnsupported:
                    return ErrorResponse.ErrorCode.EValidationImageUnsupported;
                case ProblemCodes.ValidationImageCompatibilityUnavailable:
                    return ErrorResponse.ErrorCode.EValidationImageCompatibilityUnavailable;
                // A host that is not a Windows machine is reported as an unsupported operating
                // system rather than as a generic deployment failure.
                case ProblemCodes.HostIsNotWindowsMachine:
                    return ErrorResponse.ErrorCode.DEPLOY_OperatingSystemIsNotSupported;
                // Because DeployUnexpectedError also yields DEPLOY_UnknownProblem, a task
                // reporting that code may have failed with DeployUnexpectedError or with any
                // problem code that has no case here.
                default:
                    return ErrorResponse.ErrorCode.DEPLOY_UnknownProblem;
            }
        }
    }
}
