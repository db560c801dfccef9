/*
 * Describes one infrastructure: its identity, type, address, settings, account and last connection
 * state. IInfrastructureFactory takes it to build an IInfrastructure.
 */
using Daldario.Viis.Infrastructures.Model;

using System.Diagnostics.CodeAnalysis;

namespace Daldario.Virtualization3.Interfaces.Models.Infrastructure;

public class InfrastructureInfo
{
    /// <summary>
    /// DisallowNull only informs nullable analysis on the Id, Type and Address setters; nothing
    /// stops a null at run time.
    /// </summary>
    public InfrastructureId Id { get; [param: DisallowNull] set; }

    public InfrastructureType Type { get; [param: DisallowNull] set; }

    public ServiceAddress Address { get; [param: DisallowNull] set; }

    public InfrastructureSpecificSettingsBase SpecificSettings { get; set; }

    public string Name { get; set; }

    public ConnectionInfo ConnectionInfo { get; set; }

    public InfrastructureAccount Account { get; set; }
}
