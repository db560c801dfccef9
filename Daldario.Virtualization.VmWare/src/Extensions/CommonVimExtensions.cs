/*
 * Turns the property changes of an object update into the DynamicProperty form used by retrieved
 * object contents, and refuses add and remove operations on collection properties.
 */
using VimApi;

namespace Daldario.Virtualization.VmWare.Extensions;

public static class CommonVimExtensions
{
    public static DynamicProperty[]? ToPropSet(this PropertyChange[]? propertyChanges)
    {
        if (propertyChanges == null)
        {
            return null;
        }

        if (propertyChanges.Any(x => IsPropertyChangeOperation(x.op)))
        {
            throw new NotSupportedException("Collection operations are not supported.");
        }

        // An assign keeps its value; any other operation that gets this far produces a null val.
        return propertyChanges.Select(x => new DynamicProperty
        {
            name = x.name,
            val = x.op == PropertyChangeOp.assign ? x.val : null
        }).ToArray();
    }

    private static bool IsPropertyChangeOperation(PropertyChangeOp operation)
    {
        return operation is PropertyChangeOp.add or PropertyChangeOp.remove;
    }
}
