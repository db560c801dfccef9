namespace Daldario.Ksc.Management.Model.HstAccessControl;

/// <summary>
/// One permission of an access-control entry: the operations of a product area it grants or denies.
/// </summary>
public class AclPermission
{
    public string? Name { get; set; }

    public string? Type { get; set; }

    public string? DisplayName { get; set; }

    public string? Description { get; set; }

    public string? Product { get; set; }

    public string? Version { get; set; }

    public int OperationMask { get; set; }
}
