namespace Daldario.Ksc.Management.Model.KscGroups;

/// <summary>
/// Identifier (GID) of KSC administration group.
/// </summary>
public class KscGroupId
{
    private readonly int _value;
    private KscGroupId(int groupId)
        => _value = groupId;

    /// <summary>
    /// Sentinel with value -1. Equality is by value, so FromInt(-1) == NotFound is true.
    /// </summary>
    public static KscGroupId NotFound { get; } = FromInt(-1);

    /// <summary>
    /// Return value of KSC group ID.
    /// </summary>
    /// <returns>Group ID.</returns>
    public int AsInt() => _value;

    /// <summary>
    /// Factory method for creating <see cref="KscGroupId"/>.
    /// </summary>
    /// <param name="groupId">Group ID value, must be non-negative integer value.</param>
    /// <returns>Instance of <see cref="KscGroupId"/>.</returns>
    public static KscGroupId FromInt(int groupId) => new KscGroupId(groupId);

    /// <summary>
    /// Null-safe value equality. Both null gives true, exactly one null gives false, otherwise the
    /// wrapped ints are compared.
    /// </summary>
    public static bool operator ==(KscGroupId a, KscGroupId b)
    {
        if (a is null && b is null)
            return true;

        if (a is null || b is null)
            return false;

        return a._value == b._value;
    }

    public static bool operator !=(KscGroupId a, KscGroupId b)
        => !(a == b);

    /// <summary>
    /// Delegates to ==, so a non-KscGroupId argument gives false.
    /// </summary>
    public override bool Equals(object? obj) => this == obj as KscGroupId;

    public override int GetHashCode() => _value.GetHashCode();
}
