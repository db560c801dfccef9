/*
 * Defines integer enums for hypervisor and virtual machine states, hypervisor kinds, deployment
 * steps, problem and recommendation codes, and power requests. Every enum here gives some values
 * several names. ToString on such a value is not guaranteed to return a particular one of its
 * names. A switch may list only one name per value, while Enum.Parse accepts every name. The enums
 * have separate numbering, so the same word can mean different numbers in two of them. Values must
 * therefore be mapped by name or by explicit code, not by casting. The exception is enable,
 * disable, pause and suspend, where VirtualMachineRequest and VirtualMachineState agree.
 */
namespace Daldario.Viis.Hypervisors.Core
{
    /// <summary>
    /// Running, Started and Online are all 1, and Stopped and Offline are 2. These differ from
    /// VirtualMachineState, where Running is 2 and Stopped is 3. Casting HypervisorState.Stopped
    /// (2) to VirtualMachineState gives Enabled, and casting Running (1) gives an unnamed value.
    /// </summary>
    public enum HypervisorState
    {
        /// <summary>
        /// Numeric values are explicit and may be stored or exchanged, so existing members must
        /// keep their numbers.
        /// </summary>
        UnknownState    =  0,
        EnabledState    =  1,
        DisabledState   =  2,
        MaintenanceModeState = 3,
        // Names the callers use for the same states.
        Unknown = UnknownState,
        Started = EnabledState,
        Running = EnabledState,
        Online = EnabledState,
        Stopped = DisabledState,
        Offline = DisabledState,
        MaintenanceMode = MaintenanceModeState,
        Maintenance = MaintenanceModeState,
    }

    /// <summary>
    /// KvmUsingLibvirt is the same value as Libvirt (4). A switch cannot list both, and a
    /// dictionary keyed by this enum sees them as one key. default(HypervisorType) is
    /// UnknownHypervisor.
    /// </summary>
    public enum HypervisorType
    {
        /// <summary>
        /// Values 1 and 5 are unassigned, so any new type must not reuse a number implied by
        /// position.
        /// </summary>
        UnknownHypervisor  = 0,
        Xen                = 2,
        VmWare             = 3,
        Libvirt            = 4,
        Proxmox            = 6,
        Vms                = 7,
        Fc                 = 8,
        Nutanix            = 9,
        TionixOpenStack    = 10,
        OpenStack          = 11,
        ALTVirtualizationServer = 12,
        AstraLinux         = 13,
        NumaVServer        = 14,
        VkCloudOpenStack   = 15,
        BasisVControl      = 16,
        KvmUsingLibvirt    = Libvirt,
    }

    public enum VirtualMachineState
    {
        /// <summary>
        /// Value 1 is absent and the paused-through-resuming values start at 32768, matching
        /// VirtualMachineRequest for pause and suspend.
        /// </summary>
        Unknown = 0,
        Enabled = 2,
        Disabled = 3,
        Paused = 32768,
        Suspended = 32769,
        Starting = 32770,
        Snapshotting = 32771,
        /// <summary>
        /// 32772 is skipped between Snapshotting and Saving, and 32775 is skipped between Stopping
        /// and Pausing. Casting either number gives a value with no name, for which Enum.IsDefined
        /// returns false.
        /// </summary>
        Saving = 32773,
        Stopping = 32774,
        Pausing = 32776,
        Resuming = 32777,
        // Names the callers use for the same states.
        Running = Enabled,
        PoweredOn = Enabled,
        PowerOn = Enabled,
        On = Enabled,
        Stopped = Disabled,
        PoweredOff = Disabled,
        PowerOff = Disabled,
        Off = Disabled,
        ShutOff = Disabled,
        Suspend = Suspended,
        SleepingOrSaved = Suspended,
        SaveState = Suspended,
        PoweringOn = Starting,
        SwitchingOn = Starting,
        TurningOff = Stopping,
        PoweringOff = Stopping,
        SwitchingOff = Stopping,
        /// <summary>
        /// NotDefined and Invalid are 0 like Unknown, and 0 is also default(VirtualMachineState).
        /// An unset field therefore compares equal to all three names.
        /// </summary>
        NotDefined = Unknown,
        Invalid = Unknown,
    }

    /// <summary>
    /// The zero value is a real step, SvmImageDownload, and not a marker for no step, so an unset
    /// DeployStepType field reads as that step.
    /// </summary>
    public enum DeployStepType
    {
        /// <summary>
        /// Members name individual deployment and rollback steps. The numbers are explicit, so a
        /// new step must take a fresh value rather than renumber existing ones.
        /// </summary>
        SvmImageDownload = 0,
        UploadSvmImage = 1,
        SvmNetworkAddressingSettingsConfiguration = 2,
        StartSvm = 3,
        WaitForIpAddressesDetection = 4,
        SearchForSshSessionIpAddress = 5,
        SvmConfiguration = 6,
        RestartSvm = 7,
        StopSvm = 8,
        DeleteSvm = 9,
        SvmFunctionalityValidation = 10,
        DeleteSvmDiskImageFile = 11,
        SvmNetworkSetup = 12,
        DeploymentSessionInitialization = 13,
        CreateNewVirtualMachine = 14,
        ConfigureSvmSystemResources = 15,
        SetupWinRmProtocolSettings = 16,
        PrepareHypervisorConnectionSettings = 17,
        RegisterVirtualMachineInCluster = 18,
        UnregisterVirtualMachineFromCluster = 19,
        DecompressSvmImage = 20,
        SetupGuestEnvironmentOnSvmImage = 21,
        PrepareSvmDomainXmlDeclaration = 22,
        DefineSvmDomain = 23,
        DeleteVolume = 24,
        DeletePort = 25,

        /// <summary>
        /// InstallVmTools takes 26, right after DeletePort, so the step values run from 0 to 26
        /// with no gaps.
        /// </summary>
        InstallVmTools = 26,

        // Names the callers use for the same steps.
        UploadVirtualDiskImageAndCreateVirtualMachine = UploadSvmImage,
        AssignStaticIpAddressThroughSshSession = SvmNetworkAddressingSettingsConfiguration,
        StartVirtualMachine = StartSvm,
        ConfigureVirtualMachine = SvmConfiguration,
        StopVirtualMachineStep = StopSvm,
        UnregisterVirtualMachineStep = DeleteSvm,
        ValidateSvmFunctionality = SvmFunctionalityValidation,
        DeleteVirtualImageStep = DeleteSvmDiskImageFile,
        ConfigureSvmNetworks = SvmNetworkSetup,
        InitializeDeploymentSession = DeploymentSessionInitialization,
        CreateVirtualMachineStep = CreateNewVirtualMachine,
        ConfigureSvmSystemResourcesStep = ConfigureSvmSystemResources,
        DecompressSvmImageInLibvirt = DecompressSvmImage,
        SetupKvmGuestEnvironmentOnSvmStep = SetupGuestEnvironmentOnSvmImage,
        PrepareXmlDeclarationForSvmDomain = PrepareSvmDomainXmlDeclaration,
        DefineSvmDomainThroughLibvirt = DefineSvmDomain,
        DeleteVolumeStep = DeleteVolume,
        DeletePortStep = DeletePort,
        InstallVmToolsInSvm = InstallVmTools,
    }

    public enum ProblemCodes
    {
        /// <summary>
        /// Each problem is paired with a RecommendationCodes value by code elsewhere; the two enums
        /// are not numbered in parallel.
        /// </summary>
        UnknownProblem = 0,
        CannotEstablishTrustRelationship = 1,
        CannotStartVirtualMachine = 2,
        HypervisorConnectionCouldNotBeEstablished = 3,
        HypervisorConnectionUnauthorizedAccess = 4,
        HypervisorConnectionNotEnoughPrivileges = 5,
        IpAddressForSshSessionNotFound = 6,
        LibvirtApiIsNotDetectedOnConnectedHost = 7,
        NoNetworkWithMatchingName = 8,
        NotEnoughPhysicalMemoryOnHost = 9,
        NotEnoughSpaceForSvmImageUploading = 10,
        OpenStackNotEnoughPhysicalMemoryOnHost = 11,
        OpenstackUnsupportedKeystoneApiVersion = 12,
        OperatingSystemIsNotSupported = 13,
        ProxyServerAuthenticationFailed = 14,
        RemoteProcessStartAccessDenied = 15,
        ServerConnectionIsLost = 16,
        ServerConnectionIsNotEstablished = 17,
        SshConnectionAuthentificationFailed = 18,
        StorageForSvmInstallationNotFound = 19,
        SvmCannotConnectToDaldarioSecurityCenter = 20,
        SvmImageDescriptionFileFormatIsNotSupported = 21,
        SvmImageDescriptionFileIsNotFound = 22,
        SvmImageFileNotFound = 23,
        SvmIpAddressesWereNotDetected = 24,
        SvmStaticIpAddressWasNotDetected = 25,
        VirtualMachineStateSwitchingFailure = 26,
        VirtualMachineWithSuchNameAlreadyExists = 27,
        InsufficientResources = 28,
        UploadImageTimeout = 29,
        XenOriginalHostNotFound = 30,

        // Names the callers use for the problems above.
        XenCannotFindOriginalHost = XenOriginalHostNotFound,
        SvmNameIsAlreadyInUse = VirtualMachineWithSuchNameAlreadyExists,
        DuplicateNameOfVirtualMachineInVirtualInfrastructure = VirtualMachineWithSuchNameAlreadyExists,
        NotEnoughRandomAccessMemory = NotEnoughPhysicalMemoryOnHost,
        NotEnoughRandomAccessMemoryOpenStack = OpenStackNotEnoughPhysicalMemoryOnHost,
        DoesNotHaveIP = SvmIpAddressesWereNotDetected,
        WaitingForIpsTimeout = SvmIpAddressesWereNotDetected,
        ConfiguredIpAddressNotDetected = SvmStaticIpAddressWasNotDetected,
        GetSessionIpAddressFailed = IpAddressForSshSessionNotFound,
        SourceImageDoesNotExist = SvmImageFileNotFound,
        HostDoesNotHaveEnoughSpace = NotEnoughSpaceForSvmImageUploading,
        SvmImageUploadingTimeoutReached = UploadImageTimeout,
        FailedToUploadImageDueToTimeout = UploadImageTimeout,
        SvmNoStorageFound = StorageForSvmInstallationNotFound,
        SvmNoNetworkFound = NoNetworkWithMatchingName,
        FailedConnection = HypervisorConnectionCouldNotBeEstablished,

        // Problems of their own.
        AdvanceConfigurationRequired = 31,
        AgentNotInstalled = 32,
        AuthenticationFailed = 33,
        CannotDetectCompatibleEntity = 34,
        CertificateIsNotTrusted = 35,
        CertificateMismatch = 36,
        CertificateUntrusted = 37,
        CredentialsAreInvalid = 38,
        DeployUnexpectedError = 39,
        DiagnosticsFailed = 40,
        DuplicateHypervisorSessionTimeoutContactingVmWareHypervisor = 41,
        FailedToPowerOnSvm = 42,
        FailedToStartService = 43,
        HostIsNotWindowsMachine = 44,
        HostUnreachable = 45,
        ImageStatusActiveRequestTimeout = 46,
        ImageUploadFailed = 47,
        InvalidAdditionalConnectionOptions = 48,
        InvalidConnectionSettings = 49,
        InvalidCredentialSettings = 50,
        InvalidCredentials = 51,
        InvalidSettingsFile = 52,
        InvalidUserInput = 53,
        NetworkBlocksTheUpdateServer = 54,
        NetworkConnectionError = 55,
        NetworkUnreachable = 56,
        NoActiveVCenterSession = 57,
        NoRootPrivilegesOnServerHypervisor = 58,
        NoSpaceLeft = 59,
        NotConnectedToVCenter = 60,
        NotEnoughHardwareResources = 61,
        NotSafeConnection = 62,
        RemoteHypervisorApiTypeIsNotSupported = 63,
        ResourceUnavailable = 64,
        SettingsValidationError = 65,
        StartCommandTimedOut = 66,
        SvmAgentApiIncompatibility = 67,
        SvmCannotBeDeletedOnError = 68,
        SvmCannotBeDeletedWithoutSnapshot = 69,
        SvmCredentialsAreInvalid = 70,
        SvmHardwareIsNotResponding = 71,
        SvmNoAgentConnection = 72,
        SvmNoHardwareAcceleration = 73,
        SvmTemplateIsCorrupted = 74,
        SvmTemplateUnavailable = 75,
        SvmTimeoutDuringCreation = 76,
        TimeDifference = 77,
        UnexpectedHypervisorFailure = 78,
        UnsupportedKeystoneApi = 79,
        UpdateScriptError = 80,
        ValidationImageCompatibilityUnavailable = 81,
        ValidationImageNotFound = 82,
        ValidationImageUnsupported = 83,
        ValidationIncorrectImageHash = 84,
        ValidationIncorrectImageSignature = 85,
        VirtualNetworkNotFound = 86,
        VirtualizationSoftwareProvidesNoResponseDueToIllegalState = 87,
        VmIsNotRunning = 88,
        VmStartupErrorInsufficientMemory = 89,
        /// <summary>
        /// This value is 90, while RecommendationCodes.XenIncorrectLoginOrPassword is 4. Enum.Parse
        /// on the name gives the matching recommendation, but casting 90 to RecommendationCodes
        /// gives an unnamed value.
        /// </summary>
        XenIncorrectLoginOrPassword = 90,
    }

    public enum RecommendationCodes
    {
        /// <summary>
        /// InsufficientResources is 23 here but 28 in ProblemCodes, so members with the same name
        /// cannot be converted between these enums by number.
        /// </summary>
        NoRecommendations = 0,
        CheckServerConnection = 1,
        CheckHypervisorStateAndNetworkConnectionWithDeploymentHost = 2,
        UnauthorizedAccessOrNetworkConnectionWithDeploymentHost = 3,
        CheckHypervisorConnectionCredentials = 4,
        CheckSshConnectionCredentials = 5,
        TryToDisableSudoRequireTtyOption = 6,
        CheckSvmImageFilePath = 7,
        SpecifyValidSvmImage = 8,
        CheckDestinationImageFile = 9,
        SelectStorageWithSufficientFreeSpaceForSvmDeployment = 10,
        CheckStorageParametersForSvmDeployment = 11,
        CheckPresenceOfNetworkInterfacesForSelectedNetwork = 12,
        CheckHypervisorConnectionParametersForDomainAdministratorPermissions = 13,
        CheckAdministratorAccountPermissionsForHypervisorConnectionParameters = 14,
        FreePhysicalMemoryToContinue = 15,
        OpenStackFreePhysicalMemoryToContinue = 16,
        SpecifyAnotherCredentials = 17,
        SpecifyAnotherVirtualMachineName = 18,
        HyperVServiceIsNotStarted = 19,
        NotEnoughMemoryToStartVirtualMachine = 20,
        AddUserToSudoers = 21,
        ChangeOpenstackKeystoneApiVersion = 22,
        InsufficientResources = 23,

        // Names the callers use for the recommendations above.
        None = NoRecommendations,
        Empty = NoRecommendations,
        Undefined = NoRecommendations,
        ToDo = NoRecommendations,
        UserNotInSudoers = AddUserToSudoers,
        SudoRequiresTtyRecommendation = TryToDisableSudoRequireTtyOption,
        SetUniqueVmNameForSvm = SpecifyAnotherVirtualMachineName,
        CheckDestinationHasEnoughStorageSpace = SelectStorageWithSufficientFreeSpaceForSvmDeployment,
        CheckImageIsValid = SpecifyValidSvmImage,
        FreeUpMemoryAndTryAgain = FreePhysicalMemoryToContinue,
        ConfigureSupportedKeystoneApi = ChangeOpenstackKeystoneApiVersion,
        /// <summary>
        /// VerifyCredentialsAreCorrect, CredentialPassword and XenIncorrectLoginOrPassword all
        /// resolve to CheckHypervisorConnectionCredentials (4).
        /// </summary>
        VerifyCredentialsAreCorrect = CheckHypervisorConnectionCredentials,
        CredentialPassword = CheckHypervisorConnectionCredentials,
        XenIncorrectLoginOrPassword = CheckHypervisorConnectionCredentials,
        UsePrivilegedAccount = CheckAdministratorAccountPermissionsForHypervisorConnectionParameters,

        // Recommendations of their own.
        CheckConfiguration = 24,
        CheckSvmAvailability = 25,
        ChooseAdequateOperationMemorySizeAndTryAgainOrUseDifferentVmConfiguration = 26,
        ConnectToVCenter = 27,
        FreeUpClusterMemoryAndTryAgain = 28,
        IncorrectIpOrUnavailableMachine = 29,
        OptionsInIpFieldShouldBeCheck = 30,
        TypeOrAddressOrCredentialName = 31,
        VerifyCorrectnessOfVCenterAddress = 32,
    }

    public enum ParametrizedProblemCodes
    {
        /// <summary>
        /// These problems carry a parameter, such as the network or the host name involved.
        /// </summary>
        UnknownProblem = 0,
        NetworkInterfacesWereNotFound = 1,
        CannotResolveToIpAddress = 2,
        /// <summary>
        /// FailedToResolveHostAddress is an alias of 2, so VmsInvalidServerAddress sets 3
        /// explicitly. These numbers overlap ProblemCodes, where 3 is
        /// HypervisorConnectionCouldNotBeEstablished, so the two enums must not be mixed by value.
        /// </summary>
        FailedToResolveHostAddress = CannotResolveToIpAddress,
        VmsInvalidServerAddress = 3
    }

    /// <summary>
    /// No member is 0, so default(VirtualMachineRequest) is an unnamed value. An unset request
    /// field holds neither a valid request nor an unknown marker.
    /// </summary>
    public enum VirtualMachineRequest
    {
        /// <summary>
        /// The values match the VirtualMachineState members they lead to (enable 2, disable 3,
        /// pause 32768, suspend 32769). Reboot uses 10, which has no matching state.
        /// </summary>
        EnableRequest = 2,
        DisableRequest = 3,
        RebootRequest = 10,
        PauseRequest = 32768,
        SuspendRequest = 32769,
        /// <summary>
        /// ResumeRequest is 11, while the Resuming state is 32777, so casting a resume request to
        /// VirtualMachineState gives an unnamed value. 12 is unused before SaveAndContinue (13).
        /// </summary>
        ResumeRequest = 11,
        SaveAndContinue = 13,
        UpdateAndContinue = 14,

        // Names the callers use for the requests above.
        Start = EnableRequest,
        PowerOn = EnableRequest,
        On = EnableRequest,
        TurnOn = EnableRequest,
        Run = EnableRequest,
        StartUp = EnableRequest,
        /// <summary>
        /// ResumeOrTurnOn and RunningOrResumed are EnableRequest (2), not ResumeRequest (11), so a
        /// switch case for ResumeRequest does not catch them.
        /// </summary>
        ResumeOrTurnOn = EnableRequest,
        RunningOrResumed = EnableRequest,
        Stop = DisableRequest,
        Shutdown = DisableRequest,
        ShutDown = DisableRequest,
        Off = DisableRequest,
        PowerOff = DisableRequest,
        TurnOff = DisableRequest,
        Reset = RebootRequest,
        Restart = RebootRequest,
        Reboot = RebootRequest,
        RestartWithTimeout = RebootRequest,
        Pause = PauseRequest,
        Paused = PauseRequest,
        /// <summary>
        /// PauseOrSuspend equals PauseRequest (32768), not SuspendRequest. Paused has the same
        /// number as VirtualMachineState.Paused, so casting it gives that state.
        /// </summary>
        PauseOrSuspend = PauseRequest,
        Suspend = SuspendRequest,
        SleepOrSave = SuspendRequest,
        Resume = ResumeRequest
    }
}
