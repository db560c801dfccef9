namespace Daldario.Ksc.Management.Model.User;

/// <summary>
/// A KSC user as the server lists it; the password is never part of it.
/// </summary>
public class User
{
    public int Id { get; set; }

    public string? Name { get; set; }

    public bool Enabled { get; set; }

    public string? FullName { get; set; }

    public string? Description { get; set; }

    public string? Email { get; set; }

    public string? Phone { get; set; }

    public bool Uis { get; set; }
}
