/*
 * Collects traversal and property specs around one root object and assembles them into a single
 * PropertyFilterSpec for the vSphere property collector. Instances come only from
 * StartFromRootObject. Callers append traversals and property specs, then call
 * BuildPropertyFilter.
 */
namespace Daldario.Viis.Hypervisors.VmWare
{
    using System.Collections.Generic;
    using System.Linq;

    using VimApi;

    public class QueryBuilder
    {
        private readonly VimApi.ObjectSpec _rootObjectSpec;

        private readonly IList<VimApi.SelectionSpec> _selectionSpecifications = new List<VimApi.SelectionSpec>();

        private readonly IList<VimApi.PropertySpec> _propertySpecifications = new List<VimApi.PropertySpec>();

        private QueryBuilder(VimApi.ManagedObjectReference rootObject)
        {
            // The root spec is created once, with skip set to true, and is reused by every build.
            _rootObjectSpec = new VimApi.ObjectSpec { obj = rootObject, skip = true };
        }

        public static QueryBuilder StartFromRootObject(VimApi.ManagedObjectReference rootObject) => new QueryBuilder(rootObject);

        public void AppendTraverse(TraversePath traverse) => _selectionSpecifications.Add(traverse.Specification);

        public void AddPropertySpecification(VimApi.PropertySpec propertySpecification) => _propertySpecifications.Add(propertySpecification);

        public VimApi.PropertyFilterSpec BuildPropertyFilter()
        {
            // Each build copies the current selection specs into the shared root spec, so building
            // again after more appends reflects all of them.
            _rootObjectSpec.selectSet = _selectionSpecifications.ToArray();

            VimApi.PropertyFilterSpec result = new VimApi.PropertyFilterSpec
            {
                objectSet = new[] { _rootObjectSpec },
                propSet = _propertySpecifications.ToArray()
            };

            return result;
        }
    }
}
