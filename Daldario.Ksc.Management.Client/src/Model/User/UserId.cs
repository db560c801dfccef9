/*
 * Immutable wrapper for an integer user id, built only through FromInt or the shared AllUsers
 * instance.
 */
namespace Daldario.Ksc.Management.Client.Model.User;

public class UserId
{
    private readonly int _value;

    private UserId(int userId)
    {
        _value = userId;
    }

    public int AsInt()
    {
        return _value;
    }

    public static UserId FromInt(int userId)
    {
        return new UserId(userId);
    }

    /// <summary>
    /// A single shared instance holding -1, created once through FromInt.
    /// </summary>
    public static UserId AllUsers { get; } = FromInt(-1);
}
