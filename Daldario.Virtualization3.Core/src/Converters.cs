/*
 * Translates infrastructure model values into the hypervisor layer's own enums. One path maps an
 * InfrastructureType to the HypervisorType used to pick a hypervisor implementation. The other
 * maps a concrete deployment step class to the DeployStepType category it is reported under. That
 * lets steps from Xen, VMware, libvirt, Proxmox, Virtuozzo, FusionCompute, Nutanix and OpenStack
 * share one vocabulary. The only shared state is the read-only step table, which is filled once
 * during static initialization. After that, lookups only read it, so calls need no order or setup.
 */
using System;
using System.Collections.Generic;

using Daldario.Viis.Hypervisors.Common.Exceptions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.DeploymentSteps;
using Daldario.Viis.Hypervisors.FusionCompute.Deployment;
using Daldario.Viis.Hypervisors.Kvm.Common.Deployment;
using Daldario.Viis.Hypervisors.Libvirt.Deployment;
using Daldario.Viis.Hypervisors.Libvirt.Deployment.Rollback;
using Daldario.Viis.Hypervisors.Nutanix.Deployment;
using Daldario.Viis.Hypervisors.OpenStack.Deployment;
using Daldario.Viis.Hypervisors.Proxmox.Deployment;
using Daldario.Viis.Hypervisors.VmWare.Deployment;
using Daldario.Viis.Hypervisors.Xen.DeploySteps;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Hypervisors.Virtuozzo.Deployment;

using DeleteVirtualMachineStep = Daldario.Viis.Hypervisors.Xen.DeploySteps.DeleteVirtualMachineStep;

namespace Daldario.Virtualization3.Core
{
    /// <summary>
    /// Has no instance fields, and both conversions are static, so callers use the class name and
    /// never create an instance. Supporting a new step class or infrastructure kind means editing
    /// this class.
    /// </summary>
    internal class Converters
    {
        /// <summary>
        /// Several infrastructure kinds share one hypervisor kind: the libvirt-based ALT and Astra
        /// become KvmUsingLibvirt. A kind without a case here throws instead of falling back, so
        /// each new InfrastructureType value needs its own case.
        /// </summary>
        internal static HypervisorType ToHypervisorType(InfrastructureType value)
        {
            // The switch matches exact enum values. An integer cast to InfrastructureType that
            // names no member reaches the default branch and throws just like an unhandled member.
            // For example, (InfrastructureType)999 throws.
            switch (value)
            {
                // Most cases pair members with the same name, but not all of them do. Each one
                // must be checked against the HypervisorType member it returns, not inferred from
                // the name.
                case InfrastructureType.Proxmox:
                    return HypervisorType.Proxmox;
                case InfrastructureType.Xen:
                    return HypervisorType.Xen;
                // NumaVServer keeps a HypervisorType of its own. It is not folded into the libvirt
                // group below, even though it is also listed separately.
                case InfrastructureType.NumaVServer:
                    return HypervisorType.NumaVServer;
                case InfrastructureType.Libvirt:
                case InfrastructureType.ALTVirtualizationServer:
                case InfrastructureType.AstraLinux:
                    return HypervisorType.KvmUsingLibvirt;
                case InfrastructureType.VmWare:
                    return HypervisorType.VmWare;
                // Rosplatforma is the one case here whose target name shares nothing with its
                // source name. It returns Vms, so a search by infrastructure name will not find
                // the hypervisor value.
                case InfrastructureType.Rosplatforma:
                    return HypervisorType.Vms;
                case InfrastructureType.BasisVControl:
                    return HypervisorType.BasisVControl;
                // FusionCompute returns the shortened Fc, and NutanixPrism returns Nutanix. Any
                // code matching on HypervisorType must use these target names.
                case InfrastructureType.FusionCompute:
                    return HypervisorType.Fc;
                case InfrastructureType.NutanixPrism:
                    return HypervisorType.Nutanix;
                // The three OpenStack flavours stay apart. TionixOpenStack, OpenStack and
                // VkCloudOpenStack each return their own HypervisorType, unlike the libvirt-based
                // kinds, which are merged into one value.
                case InfrastructureType.TionixOpenStack:
                    return HypervisorType.TionixOpenStack;
                case InfrastructureType.OpenStack:
                    return HypervisorType.OpenStack;
                case InfrastructureType.VkCloudOpenStack:
                    return HypervisorType.VkCloudOpenStack;
                default:
                    // The exception is built from the rejected value, so the failure shows which
                    // InfrastructureType had no case. Nothing is returned for it.
                    throw new UnexpectedEnumValueException(value);
            }
        }

        /// <summary>
        /// Keys are exact step classes. Classes with the same short name in different hypervisor
        /// namespaces are listed by full name, because the using alias binds
        /// DeleteVirtualMachineStep to the Xen class only. Many classes share one category: every
        /// rollback delete, and the rollback CancelJobStep, count as UnregisterVirtualMachineStep.
        /// Upload steps of all hypervisors count as UploadVirtualDiskImageAndCreateVirtualMachine.
        /// </summary>
        private static readonly Dictionary<Type, DeployStepType> _deploymentStepTypes = new ()
        {
            [typeof(StartVirtualMachineStep)] = DeployStepType.StartVirtualMachine,
            [typeof(WaitForIpAddressesDetectionStep)] = DeployStepType.WaitForIpAddressesDetection,
            [typeof(SearchForSshSessionIpAddressStep)] = DeployStepType.SearchForSshSessionIpAddress,
            [typeof(ConfigureVirtualMachineStep)] = DeployStepType.ConfigureVirtualMachine,
            [typeof(StopVirtualMachineStep)] = DeployStepType.StopVirtualMachineStep,
            [typeof(ValidateSvmFunctionalityStep)] = DeployStepType.ValidateSvmFunctionality,
            [typeof(Daldario.Viis.Hypervisors.Deployment.DeploymentSteps.Rollback.DeleteVirtualMachineStep)] = DeployStepType.UnregisterVirtualMachineStep,
            [typeof(Daldario.Viis.Hypervisors.Deployment.DeploymentSteps.Rollback.CancelJobStep)] = DeployStepType.UnregisterVirtualMachineStep,
            [typeof(Daldario.Viis.Hypervisors.Xen.DeploySteps.UploadImageStep)] = DeployStepType.UploadVirtualDiskImageAndCreateVirtualMachine,
            [typeof(SetSvmNetworkStep)] = DeployStepType.ConfigureSvmNetworks,
            [typeof(Daldario.Viis.Hypervisors.Xen.DeploySteps.ConfigureSvmNetworkAddressingSettingsStep)] = DeployStepType.AssignStaticIpAddressThroughSshSession,
            [typeof(DeleteAssociatedVirtualDiskImageStep)] = DeployStepType.DeleteVirtualImageStep,
            [typeof(DeleteVirtualMachineStep)] = DeployStepType.UnregisterVirtualMachineStep,
            [typeof(Daldario.Viis.Hypervisors.VmWare.Deployment.CreateVirtualMachineStep)] = DeployStepType.CreateVirtualMachineStep,
            [typeof(Daldario.Viis.Hypervisors.VmWare.Deployment.UploadImageStep)] = DeployStepType.UploadVirtualDiskImageAndCreateVirtualMachine,
            [typeof(ConfigureSvmSystemResourcesStep)] = DeployStepType.ConfigureSvmSystemResourcesStep,
            [typeof(Daldario.Viis.Hypervisors.VmWare.Deployment.ConfigureSvmNetworkAddressingSettingsStep)] = DeployStepType.AssignStaticIpAddressThroughSshSession,
            [typeof(Daldario.Viis.Hypervisors.VmWare.Deployment.DeleteVirtualMachineStep)] = DeployStepType.UnregisterVirtualMachineStep,
            [typeof(SetupKvmGuestEnvironmentOnSvmStep)] = DeployStepType.SetupKvmGuestEnvironmentOnSvmStep,
            [typeof(Daldario.Viis.Hypervisors.Kvm.Common.Deployment.ConfigureSvmNetworkAddressingSettingsStep)] = DeployStepType.AssignStaticIpAddressThroughSshSession,
            [typeof(Daldario.Viis.Hypervisors.Libvirt.Deployment.InitializeDeploymentSessionStep)] = DeployStepType.InitializeDeploymentSession,
            [typeof(Daldario.Viis.Hypervisors.Libvirt.Deployment.UploadImageStep)] = DeployStepType.UploadVirtualDiskImageAndCreateVirtualMachine,
            [typeof(Daldario.Viis.Hypervisors.Libvirt.Deployment.DecompressSvmImageStep)] = DeployStepType.DecompressSvmImageInLibvirt,
            [typeof(PrepareXmlDeclarationForSvmDomainStep)] = DeployStepType.PrepareXmlDeclarationForSvmDomain,
            [typeof(DefineSvmDomainStep)] = DeployStepType.DefineSvmDomainThroughLibvirt,
            [typeof(DeleteSvmImageStep)] = DeployStepType.DeleteVirtualImageStep,
            [typeof(UndefineSvmDomainStep)] = DeployStepType.UnregisterVirtualMachineStep,
            [typeof(Daldario.Viis.Hypervisors.Proxmox.Deployment.InitializeDeploymentSessionStep)] = DeployStepType.InitializeDeploymentSession,
            [typeof(Daldario.Viis.Hypervisors.Proxmox.Deployment.CreateVirtualMachineStep)] = DeployStepType.CreateVirtualMachineStep,
            [typeof(Daldario.Viis.Hypervisors.Proxmox.Deployment.DecompressSvmImageStep)] = DeployStepType.DecompressSvmImageInLibvirt,
            [typeof(Daldario.Viis.Hypervisors.Proxmox.Deployment.UploadImageStep)] = DeployStepType.UploadVirtualDiskImageAndCreateVirtualMachine,
            [typeof(Daldario.Viis.Hypervisors.Proxmox.Deployment.Rollback.DeleteVirtualMachineStep)] = DeployStepType.UnregisterVirtualMachineStep,
            [typeof(Daldario.Viis.Hypervisors.Virtuozzo.Deployment.InitializeDeploymentSessionStep)] = DeployStepType.InitializeDeploymentSession,
            [typeof(Daldario.Viis.Hypervisors.Virtuozzo.Deployment.CreateVirtualMachineStep)] = DeployStepType.CreateVirtualMachineStep,
            [typeof(Daldario.Viis.Hypervisors.Virtuozzo.Deployment.UploadImageStep)] = DeployStepType.UploadVirtualDiskImageAndCreateVirtualMachine,
            [typeof(Daldario.Viis.Hypervisors.Virtuozzo.Deployment.AddDevicesStep)] = DeployStepType.ConfigureSvmSystemResourcesStep,
            [typeof(Daldario.Viis.Hypervisors.Virtuozzo.Deployment.ConfigureSvmNetworkAddressingSettingsStep)] = DeployStepType.AssignStaticIpAddressThroughSshSession,
            [typeof(Daldario.Viis.Hypervisors.Virtuozzo.Deployment.Rollback.DeleteVirtualMachineStep)] = DeployStepType.UnregisterVirtualMachineStep,
            [typeof(Daldario.Viis.Hypervisors.FusionCompute.Deployment.CreateVirtualMachineStep)] = DeployStepType.CreateVirtualMachineStep,
            [typeof(Daldario.Viis.Hypervisors.FusionCompute.Deployment.UploadImageStep)] = DeployStepType.UploadVirtualDiskImageAndCreateVirtualMachine,
            [typeof(Daldario.Viis.Hypervisors.FusionCompute.Deployment.InstallVmToolsStep)] = DeployStepType.InstallVmToolsInSvm,
            [typeof(NutanixCreateVirtualMachineStep)] = DeployStepType.CreateVirtualMachineStep,
            [typeof(NutanixUploadImageStep)] = DeployStepType.UploadVirtualDiskImageAndCreateVirtualMachine,
            [typeof(NutanixDeleteImageStep)] = DeployStepType.DeleteVirtualImageStep,
            [typeof(OpenStackCreateVirtualMachineStep)] = DeployStepType.CreateVirtualMachineStep,
            [typeof(OpenStackUploadImageStep)] = DeployStepType.UploadVirtualDiskImageAndCreateVirtualMachine,
            [typeof(OpenStackDeleteImageStep)] = DeployStepType.DeleteVirtualImageStep,
            [typeof(OpenStackDeleteVolumeStep)] = DeployStepType.DeleteVolumeStep,
            [typeof(OpenStackDeletePortStep)] = DeployStepType.DeletePortStep, 
        };

        /// <summary>
        /// Looks up the category for a step class. The dictionary compares types for equality, so a
        /// subclass of a listed step is not found through its base class. It must be added itself.
        /// </summary>
        internal static DeployStepType ToDeployStepType(Type type)
        {
            // An unlisted step class fails here with KeyNotFoundException naming the type, rather
            // than returning a default category.
            if (!_deploymentStepTypes.TryGetValue(type, out var deployStepType))
            {
                // Reached only when the exact type is absent from the table. The message
                // interpolates the Type, giving its full name, for example "No deploy step type
                // found for Daldario.Viis.Hypervisors.Xen.DeploySteps.UploadImageStep". A null
                // argument does not get here, because Dictionary.TryGetValue throws
                // ArgumentNullException for a null key.
                throw new KeyNotFoundException($"No deploy step type found for {type}");
            }

            // Different step classes can return the same category. For example, the Xen, VMware,
            // libvirt, Proxmox, Virtuozzo, FusionCompute, Nutanix and OpenStack upload steps all
            // return UploadVirtualDiskImageAndCreateVirtualMachine. A caller therefore cannot
            // recover the step class or hypervisor from the result.
            return deployStepType;
        }
    }
}
