/*
 * Adds a selection spec to the end of a traversal spec's selectSet. A null set is treated as
 * empty, and the array is replaced by a new, longer copy, so the earlier order is kept.
 */
namespace Daldario.Viis.Hypervisors.VmWare.Extensions
{
    using System.Linq;

    using VimApi;

    public static class TraversalSpecExtensions
    {
        public static void AppendSelectionSpecification(
            this TraversalSpec traversalSpecification,
            SelectionSpec selectionSpecificationToAdd)
        {
            SelectionSpec[]  newSelection =
                (traversalSpecification.selectSet ?? new SelectionSpec[] { })
                    .Concat(new[] { selectionSpecificationToAdd })
                    .ToArray();
            traversalSpecification.selectSet = newSelection;
        }
    }
}
