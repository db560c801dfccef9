/*
 * Describes a vCenter session: connecting with connection settings, disconnecting, validating
 * state, and exposing the VIM service and content plus the known hosts and system roles.
 */
using System.Collections.Generic;
using System.Security;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;

namespace Daldario.Viis.Hypervisors.VmWare
{
	public interface IVCenterSessionState
	{
		[SecurityCritical]
		void Connect(VirtualInfrastructureConnectionSettings withConnectionSettings);
		bool IsConnected { get; }
		[SecurityCritical]
		void Disconnect();
		void ValidateSessionState();
		VimApi.VimPortType Service { get; }
		VimApi.ServiceContent Content { get; }
		IEnumerable<Host> Hosts { get; }
		IEnumerable<Role> SystemRoles { get; }
	}
}
