/*
 * How a network interface gets its address; Dynamic is 0 and so the default.
 */
namespace Daldario.Virtualization3.Interfaces.Models;

public enum NetworkAddressingType
{
    Dynamic,
    Static
}
