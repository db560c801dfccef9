/*
 * One service endpoint of an infrastructure, with its protocol, version and connection state.
 */
using Daldario.Viis.Infrastructures.Model;

namespace Daldario.Virtualization3.Interfaces.Models.Infrastructure;

public class InfrastructureService
{
    public ServiceAddress Address { get; set; }

    public string Protocol { get; set; }

    public string Version { get; set; }

    public ConnectionStatus ConnectionStatus { get; set; }

    public ConnectionProblemCode ProblemCode { get; set; }
}
