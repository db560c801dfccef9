namespace Daldario.Ksc.Management.Model.User;

/// <summary>
/// A user to create: name and password are required, the rest optional.
/// </summary>
public class CreateUserInfo
{
    public CreateUserInfo(string userName, string password)
    {
        UserName = userName;
        Password = password;
    }

    public string UserName { get; }

    public string Password { get; }

    public bool Enabled { get; set; }

    public string? FullName { get; set; }

    public string? Description { get; set; }

    public string? Email { get; set; }

    public string? Phone { get; set; }

    public bool Uis { get; set; }
}
