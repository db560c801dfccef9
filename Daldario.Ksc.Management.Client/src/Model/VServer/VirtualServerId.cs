/*
 * Immutable wrapper for an integer virtual server id with value equality. The == operator compares
 * the wrapped ints, and Equals and GetHashCode both follow it, so two instances built from the
 * same number match in comparisons and as dictionary keys.
 */
namespace Daldario.Ksc.Management.Client.Model.VServer;

public class VirtualServerId
{
    private readonly int _value;

    private VirtualServerId(int virtualServerId)
    {
        _value = virtualServerId;
    }

    public int AsInt()
    {
        return _value;
    }

    public static VirtualServerId FromInt(int virtualServerId)
    {
        return new VirtualServerId(virtualServerId);
    }

    /// <summary>
    /// Because equality is by value, FromInt(-1) == AllServers is true.
    /// </summary>
    public static VirtualServerId AllServers { get; } = new VirtualServerId(-1);

    public static bool operator ==(VirtualServerId? a, VirtualServerId? b)
    {
        // Two null operands are equal; a null operand is never equal to a non-null one.
        if (a is null || b is null)
        {
            return a is null && b is null;
        }

        return a._value == b._value;
    }

    public static bool operator !=(VirtualServerId? a, VirtualServerId? b)
    {
        return !(a == b);
    }

    public override bool Equals(object? obj)
    {
        // An argument that is not a VirtualServerId becomes null through as, which == treats as
        // unequal to this non-null instance.
        return this == obj as VirtualServerId;
    }

    public override int GetHashCode()
    {
        // Hashes only the wrapped int, consistent with ==.
        return this._value.GetHashCode();
    }
}
