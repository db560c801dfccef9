namespace Daldario.Ksc.Management.Model.VServer;

/// <summary>
/// Virtual server ID (non-negative integer).
/// </summary>
public class VirtualServerId
{
    private readonly int _value;
    /// <summary>
    /// The constructor is private so instances come only from FromInt. The value is stored as
    /// given, and no range check happens here.
    /// </summary>
    private VirtualServerId(int vServerId) => _value = vServerId;

    /// <summary>
    /// Return value of virtual server ID.
    /// </summary>
    /// <returns>Virtual server ID.</returns>
    public int AsInt() => _value;

    /// <summary>
    /// Factory method for creating <see cref="VirtualServerId"/>.
    /// </summary>
    /// <param name="vServerId">Virtual server ID value, must be non-negative integer value.</param>
    /// <returns>Instance of <see cref="VirtualServerId"/>.</returns>
    public static VirtualServerId FromInt(int vServerId) => new VirtualServerId(vServerId);

    /// <summary>
    /// Compares by value, not by reference. Two nulls are equal, and null never equals an instance.
    /// </summary>
    public static bool operator ==(VirtualServerId a, VirtualServerId b)
    {
        if (a is null && b is null)
            return true;

        if (a is null || b is null)
            return false;

        return a._value == b._value;
    }

    public static bool operator !=(VirtualServerId a, VirtualServerId b)
        => !(a == b);

    /// <summary>
    /// Goes through the == operator. Any object that is not a VirtualServerId, and null, therefore
    /// gives false.
    /// </summary>
    public override bool Equals(object? obj) => (this == obj as VirtualServerId);

    /// <summary>
    /// Hashes the wrapped int, so it matches the value-based equality.
    /// </summary>
    public override int GetHashCode() => _value.GetHashCode();
}
