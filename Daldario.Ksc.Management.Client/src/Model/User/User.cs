namespace Daldario.Ksc.Management.Client.Model.User;

/// <summary>
/// A user as the server lists it.
/// </summary>
public class User
{
    public int Id { get; set; }

    public string Name { get; set; }

    public string Password { get; set; }

    public bool Enabled { get; set; }

    public string FullName { get; set; }

    public string Description { get; set; }

    public string Email { get; set; }

    public string Phone { get; set; }

    public bool Uis { get; set; }
}
