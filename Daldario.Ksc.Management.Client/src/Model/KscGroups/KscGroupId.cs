/*
 * Immutable wrapper for an integer group id, created only through FromInt or the shared AllGroups
 * instance.
 */
namespace Daldario.Ksc.Management.Client.Model.KscGroups;

public class KscGroupId
{
    private readonly int _value;

    private KscGroupId(int groupId)
    {
        _value = groupId;
    }

    public int AsInt()
    {
        return _value;
    }

    public static KscGroupId FromInt(int groupId)
    {
        return new KscGroupId(groupId);
    }

    /// <summary>
    /// Holds the value -1; the same instance is returned on every access.
    /// </summary>
    public static KscGroupId AllGroups { get; } = new KscGroupId(-1);
}
