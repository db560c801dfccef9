namespace Daldario.Ksc.Management.Model.User;

/// <summary>
/// Identifier of a KSC user.
/// </summary>
public class UserId
{
    private readonly int _value;

    private UserId(int userId) => _value = userId;

    public int AsInt() => _value;

    public static UserId FromInt(int userId) => new UserId(userId);

    /// <summary>
    /// The value -1 selects all users.
    /// </summary>
    public static UserId AllUsers { get; } = FromInt(-1);
}
