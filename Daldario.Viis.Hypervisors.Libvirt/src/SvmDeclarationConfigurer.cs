/*
 * Prepares a libvirt domain for reconfiguration. A running machine is switched off and waited for,
 * its current description is read and the domain is undefined. It then returns a session holding
 * that description and an action that switches the machine back on. Disposing the session
 * redefines the domain and then runs the action.
 */
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Libvirt.Scripts;
using System.Xml.Linq;

namespace Daldario.Viis.Hypervisors.Libvirt
{
    public class SvmDeclarationConfigurer
    {
        private readonly LibvirtVirtualMachine _svm;
        private readonly ScriptsExecutionSessionBase _scriptsExecutionSession;

        public SvmDeclarationConfigurer(LibvirtVirtualMachine svm, ScriptsExecutionSessionBase scriptsExecutionSession)
        {
            _svm                     = svm;
            _scriptsExecutionSession = scriptsExecutionSession;
        }

        public SvmDeclarationConfigurationSession StartConfiguration()
        {
            var isSvmCurrentlyWorking = _svm.State == VirtualMachineState.Running;

            // Stays a no-op for a machine that was not running, so disposing the session leaves
            // that machine off.
            var         restoreActionToPersistent = Actions.DoNothing;

            if (isSvmCurrentlyWorking)
            {
                _svm.ChangeState(VirtualMachineRequest.Off).WaitCompletion();

                restoreActionToPersistent = () => _svm.ChangeState(VirtualMachineRequest.On).WaitCompletion();
            }

            // The description is read before undefining, because after undefine the name no longer
            // refers to a defined domain.
            var existingDeclaration = _scriptsExecutionSession.RunScript<GetVmInformationScript, XDocument>(_svm.Name);
            _scriptsExecutionSession.RunScript<UndefineDomainScript>(_svm.Name);

            return new SvmDeclarationConfigurationSession(existingDeclaration, _scriptsExecutionSession, restoreActionToPersistent);
        }
    }
}
