namespace Daldario.Viis.Hypervisors.Core
{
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
    }

    public enum HypervisorType
    {
        /// <summary>
        /// Values 1 and 5 are unassigned, so any new type must not reuse a number implied by
        /// position.
        /// </summary>
        UnknownHypervisor  = 0,
        Xen                = 2,
        VMWare             = 3,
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
        Saving = 32773,
        Stopping = 32774,
        Pausing = 32776,
        Resuming = 32777,
    }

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

        InstallVmTools = 26,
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
        XenOriginalHostNotFound = 30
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
        InsufficientResources = 23
    }

    public enum ParametrizedProblemCodes
    {
        /// <summary>
        /// These problems carry a parameter, such as the network or the host name involved.
        /// </summary>
        UnknownProblem = 0,
        NetworkInterfacesWereNotFound = 1,
        CannotResolveToIpAddress = 2
    }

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
        SuspendRequest = 32769
    }
}
