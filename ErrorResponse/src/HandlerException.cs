/*
 * Defines an exception that carries an ErrorCode, along with the enum of those codes.
 * ErrorResponseHelper turns a code into response text by asking ErrorStringsProvider for the
 * "<name>_Text" and "<name>_Description" resources. It also writes the member's name into the
 * DTO's Code field, so the enum names act as keys shared with the resource file.
 */
using System;

namespace ErrorResponse
{
    /// <summary>
    /// The code travels in the Code field rather than in Message, so the response text is meant to
    /// come from the resource lookups rather than from the exception itself.
    /// </summary>
    public class HandlerException : Exception
    {
        /// <summary>
        /// It is set once by either constructor and cannot change afterwards.
        /// </summary>
        public readonly ErrorCode Code;

        /// <summary>
        /// This calls the parameterless Exception base constructor, so Message is the framework's
        /// default text for the type, not an empty string.
        /// </summary>
        public HandlerException(ErrorCode code)
        {
            Code = code;
        }

        /// <summary>
        /// Passing string.Empty leaves Message empty, unlike the other constructor, while still
        /// keeping the inner exception for logging or inspection.
        /// </summary>
        public HandlerException(ErrorCode code, Exception innerException) : base(string.Empty, innerException)
        {
            Code = code;
        }
    }
    /// <summary>
    /// Renaming a member changes its resource keys: for example, KSC_LoginNotSpecified looks up
    /// "KSC_LoginNotSpecified_Text". If that resource is missing, the title falls back to the bare
    /// name and the detail becomes null.
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// Zero is the default value of any unset ErrorCode. Later members take consecutive
        /// implicit values: ERR_BASE is 1, ERR_CanNotParseRequestBody is 2, and so on.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// The text before the underscore groups codes by area, and most groups open with a _BASE
        /// member.
        /// </summary>
        ERR_BASE,
        ERR_CanNotParseRequestBody,
        ERR_UnsupportedClientVersion,
        ERR_MandatoryParameterIsNotSpecified,
        ERR_PasswordPolicyNotSatisfied,
        ERR_InvalidAddressFormat,
        ERR_UnableToConnectToAddress,
        SSLCFG_BASE,
        SSLCFG_AddressNotSpecified,
        SSLCFG_InvalidAddressFormat,
        SSLCFG_UnableToConnectToAddress,
        SSLCFG_UnableToLoadCertificate,
        SSLCFG_InvalidCertificateValidationRule,
        SSHCFG_UnableToLoadThumbprint,
        KSC_BASE,
        KSC_AddressIsNotSpecified,
        KSC_AddressIsInvalid,
        KSC_LoginNotSpecified,
        KSC_PasswordNotSpecified,
        KSC_ServiceNotConfigured,
        VIRMT_BASE,
        VIRMT_VKscCredentialsNotSpecified,
        VIRMT_InvalidTenantType,
        VIRMT_InvalidPasswordFormat,
        VIRMT_TenantWithSpecifiedIdNotFound,
        VIRMT_VmWithSpecifiedIdNotFound,
        VIRMT_InvalidAgentProtectionPeriods,
        VIRMT_TenantWithSpecifiedNameAlreadyExists,
        VIRMT_UserWithSpecifiedNameAlreadyExists,
        VIRMT_VmWithSpecifiedBiosIdAlreadyExists,
        VIRMT_TenantGroupAlreadyExists,
        VIRMT_PasswordNotComplyPolicy,
        VIRINF_BASE,
        VIRINF_InfrastuctureAlreadyExists,
        VIRINF_InfrastructureNotFound,
        VIRINF_InventoryObjectNotFound,
        VIRINF_SvmImageNotFound,
        VIRINF_SvmDuplicated,
        VIRINF_SvmLocked,
        VIRINF_InvalidParameterFormat,
        VIRINF_ExistedInfrastructureTypeChanging,
        VIRINF_InventoryObjectTypeNotFound,
        VIRINF_InfrastructureNotConnected,
        VIRNSX_BASE,
        VIRNSX_ConnectionNotFound,
        VIRNSX_NotConnected,
        VIRNSX_NotSupportedByInfrastructure,
        VIRNSXT_BASE,
        VIRNSXT_ConnectionNotFound,
        TASK_BASE,
        TASK_InternalError,
        TASK_ChildTasksFailed,
        TASK_InterruptedError,
        DEPLOY_BASE,
        DEPLOY_UnknownProblem,
        DEPLOY_InfrastructureNotFound,
        DEPLOY_HostNotFound,
        DEPLOY_VirtualMachineNotFound,
        DEPLOY_VirtualMachineIsNotSvm,
        DEPLOY_StorageNotFound,
        DEPLOY_NetworkNotFound,
        DEPLOY_ProjectNotFound,
        DEPLOY_SvmImageNotFound,
        DEPLOY_LocalizationNotFound,
        DEPLOY_SvmVersionIsNotSupported,
        DEPLOY_CannotEstablishTrustRelationship,
        DEPLOY_CannotStartVirtualMachine,
        DEPLOY_HypervisorConnectionCouldNotBeEstablished,
        DEPLOY_HypervisorConnectionUnauthorizedAccess,
        DEPLOY_HypervisorConnectionNotEnoughPrivileges,
        DEPLOY_IpAddressForSshSessionNotFound,
        DEPLOY_LibvirtApiIsNotDetectedOnConnectedHost,
        DEPLOY_NotEnoughPhysicalMemoryOnHost,
        DEPLOY_NotEnoughSpaceForSvmImageUploading,
        DEPLOY_OpenStackNotEnoughPhysicalMemoryOnHost,
        DEPLOY_OpenstackUnsupportedKeystoneApiVersion,
        DEPLOY_OperatingSystemIsNotSupported,
        DEPLOY_ProxyServerAuthenticationFailed,
        DEPLOY_RemoteProcessStartAccessDenied,
        DEPLOY_ServerConnectionIsLost,
        DEPLOY_ServerConnectionIsNotEstablished,
        DEPLOY_SshConnectionAuthentificationFailed,
        DEPLOY_SvmCannotConnectToDaldarioSecurityCenter,
        DEPLOY_SvmImageDescriptionFileFormatIsNotSupported,
        DEPLOY_SvmImageDescriptionFileIsNotFound,
        DEPLOY_SvmImageFileNotFound,
        DEPLOY_SvmImageInvalidFileHash,
        DEPLOY_SvmIpAddressesWereNotDetected,
        DEPLOY_SvmStaticIpAddressWasNotDetected,
        DEPLOY_VirtualMachineStateSwitchingFailure,
        DEPLOY_VirtualMachineWithSuchNameAlreadyExists,
        DEPLOY_InsufficientResources,
        DEPLOY_UploadImageTimeout,
        DEPLOY_XenOriginalHostNotFound,
        DEPLOY_NotSuitableFlavor,
        DEPLOY_FlavorNotFound,
        DEPLOY_VolumeTypeNotFound,
        DEPLOY_AvailabilityZoneNotFound,
        DEPLOY_ServerGroupNotFound,
        THREAT_BASE,
        THREAT_SecurityServiceNotConnected,
        THREAT_SecurityServiceNotFound,
        /// <summary>
        /// The SESSION group has no _BASE member.
        /// </summary>
        SESSION_SessionNotFound,
        SESSION_QueriedUserNotFound,
        // Deploy problems reported by the hypervisors that no DEPLOY_ code above stands for.
        ESVMTemplateIsCorrupted,
        ESVMHardwareIsNotResponding,
        ESVMAgentApiIncompatibility,
        ESVMHardwareAccelerationIsDisabled,
        ESVMUpdateServerIsNotAvailable,
        ESVMCannotBeDeletedWithoutSnapshot,
        ESVMCannotBeDeletedOnError,
        EDeploymentFailedDueToInvalidUserInput,
        ECannotDetectCompatibleEntity,
        EDeploymentInvalidSettingsFile,
        ESettingValidationError,
        EValidationIncorrectImageSignature,
        EValidationImageUnsupported,
        /// <summary>
        /// Inserting a member anywhere but the end shifts the numeric value of every later member.
        /// That matters wherever the numbers, rather than the names, are stored or compared.
        /// </summary>
        EValidationImageCompatibilityUnavailable,
    }
}
