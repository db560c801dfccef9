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
        /// SystemUnknownError, so new problem codes need a case here to be reported distinctly.
        /// </summary>
        public static ErrorResponse.ErrorCode ToErrorCode(this ProblemCodes problemCode)
        {
            switch (problemCode)
            {
                case ProblemCodes.SvmTemplateIsCorrupted:
                    return ErrorResponse.ErrorCode.ESVMTemplateIsCorrupted;
                case ProblemCodes.SvmNameIsAlreadyInUse:
                    return ErrorResponse.ErrorCode.ESVMNameIsAlreadyInUse;
                case ProblemCodes.SvmHardwareIsNotResponding:
                    return ErrorResponse.ErrorCode.ESVMHardwareIsNotResponding;
                case ProblemCodes.SvmNoStorageFound:
                    return ErrorResponse.ErrorCode.ESVMStorageNotFound;
                case ProblemCodes.SvmNoNetworkFound:
                    return ErrorResponse.ErrorCode.ESVMNetworkNotFound;
                // Creation timeout maps to the image creation timeout code, not a generic timeout.
                case ProblemCodes.SvmTimeoutDuringCreation:
                    return ErrorResponse.ErrorCode.ESVMImageCreationTimeout;
                case ProblemCodes.SvmNoAgentConnection:
                    return ErrorResponse.ErrorCode.ESVMAgentConnectionFailed;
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
                // Unexpected deployment errors keep a deployment-specific code instead of falling
                // to SystemUnknownError.
                case ProblemCodes.DeployUnexpectedError:
                    return ErrorResponse.ErrorCode.ESVMDeploymentFailedDueToInternalError;
                case ProblemCodes.NotEnoughHardwareResources:
                    return ErrorResponse.ErrorCode.ENotEnoughHardwareResources;
                case ProblemCodes.SvmTemplateUnavailable:
                    return ErrorResponse.ErrorCode.ESVMTemplateUnavailable;
                case ProblemCodes.VirtualNetworkNotFound:
                    return ErrorResponse.ErrorCode.EVirtualNetworkNotFound;
                case ProblemCodes.InvalidUserInput:
                    return ErrorResponse.ErrorCode.EDeploymentFailedDueToInvalidUserInput;
                case ProblemCodes.CannotDetectCompatibleEntity:
                    return ErrorResponse.ErrorCode.ECannotDetectCompatibleEntity;
                case ProblemCodes.NetworkConnectionError:
                    return ErrorResponse.ErrorCode.EDeploymentFailedDueToNetworkConnectionError;
                // Platform credential failures and machine credential failures map to separate
                // codes; keep them apart.
                case ProblemCodes.CredentialsAreInvalid:
                    return ErrorResponse.ErrorCode.EDeploymentFailedDueToInvalidCredentials;
                case ProblemCodes.FailedToPowerOnSvm:
                    return ErrorResponse.ErrorCode.EDeploymentFailedToPowerOnSvm;
                case ProblemCodes.SvmCredentialsAreInvalid:
                    return ErrorResponse.ErrorCode.EDeploymentFailedDueToInvalidSvmCredentials;
                case ProblemCodes.InvalidSettingsFile:
                    return ErrorResponse.ErrorCode.EDeploymentInvalidSettingsFile;
                case ProblemCodes.SettingsValidationError:
                    return ErrorResponse.ErrorCode.ESettingValidationError;
                case ProblemCodes.ValidationImageNotFound:
                    return ErrorResponse.ErrorCode.EValidationImageNotFound;
                case ProblemCodes.ValidationIncorrectImageHash:
                    return ErrorResponse.ErrorCode.EValidationIncorrectImageHash;
                case ProblemCodes.ValidationIncorrectImageSignature:
                    return ErrorResponse.ErrorCode.EValidationIncorrectImageSignature;
                case ProblemCodes.ValidationImageUnsupported:
                    return ErrorResponse.ErrorCode.EValidationImageUnsupported;
                case ProblemCodes.ValidationImageCompatibilityUnavailable:
                    return ErrorResponse.ErrorCode.EValidationImageCompatibilityUnavailable;
                case ProblemCodes.HostIsNotWindowsMachine:
                    return ErrorResponse.ErrorCode.EDeploymentFailedHostIsNotWindowsMachine;
                default:
                    return ErrorResponse.ErrorCode.SystemUnknownError;
            }
        }
    }
}
