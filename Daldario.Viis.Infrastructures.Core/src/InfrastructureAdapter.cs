/*
 * Pairs the two connections to one infrastructure, an IActiveInfrastructure used for balancing and
 * an IInfrastructure used for deploy, with the id, address, type and settings copied from
 * CreateInfrastructureInfo. Connect and Disconnect act on both sides, the balancing side first,
 * while RefreshConnectionForDeploy reconnects only the deploy side.
 */
using Daldario.Viis.Infrastructures.Interfaces;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Virtualization.Interfaces;
using Daldario.Virtualization3.Interfaces;

namespace Daldario.Viis.Infrastructures.Core
{
  public class InfrastructureAdapter : IInfrastructureAdapter
  {
    public InfrastructureAdapter(
      CreateInfrastructureInfo infrastructureInfo,
      IActiveInfrastructure infrastructureForBalancing,
      IInfrastructure infrastructureForDeploy)
    {
      Id = infrastructureInfo.Id;
      Address = infrastructureInfo.Address;
      Type = infrastructureInfo.Type;
      SpecificSettings = infrastructureInfo.SpecificSettings;
      InfrastructureForBalancing = infrastructureForBalancing;
      InfrastructureForDeploy = infrastructureForDeploy;
    }

    public InfrastructureId Id { get; }

    public ServiceAddress Address { get; }

    public InfrastructureType Type { get; }

    public InfrastructureSpecificSettingsBase SpecificSettings { get; }

    public IActiveInfrastructure InfrastructureForBalancing { get; set; }

    public IInfrastructure InfrastructureForDeploy { get; set; }

    public void Connect()
    {
      InfrastructureForBalancing.StartProcess();
      InfrastructureForDeploy.ConnectAsync();
    }

    public void Disconnect()
    {
      InfrastructureForBalancing.StopProcess();
      InfrastructureForDeploy.Disconnect();
    }

    /// <summary>
    /// Only the deploy connection is dropped and reopened; the balancing process started by Connect
    /// keeps running throughout.
    /// </summary>
    public void RefreshConnectionForDeploy()
    {
      InfrastructureForDeploy.Disconnect();
      InfrastructureForDeploy.ConnectAsync();
    }
  }
}
