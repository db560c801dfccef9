/*
 * Group removal modes; EmptyOnly is the default for RemoveGroup.
 */
namespace Daldario.Ksc.Management.Client;

public enum RemoveGroupOptions
{
    EmptyOnly = 1,
    WithSubgroups = 2,
    WithHosts = 3,
}
