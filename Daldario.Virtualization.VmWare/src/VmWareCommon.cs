/*
 * Builds what is needed to read many inventory objects in one retrieval. The first part is a
 * recursive container view over the root folder, limited to the given types. The second is a
 * property filter that starts at that view and follows its view property to every object it lists.
 * The facade destroys its view after one retrieval, while the updates handler keeps its view as
 * the source of its filter.
 */
using Daldario.VIIS.Logging;
using VimApi;
using VmWareConnector;
using VmWareConnector.Model;

namespace Daldario.Virtualization.VmWare;

/**
 * <summary>
 * Contains common methods, that can be used by classes that represent service facade
 * or updates handler, or any other related class.
 * </summary>
 */
public static class VmWareCommon
{
    public static ContainerView CreateEntitiesView(
        IVimConnector vimClient, string[] objectTypes, IComponentLogger logger)
    {
        logger.Debug($"Creating a container view...");
        // true makes the view recursive, so objects in nested folders are included.
        var containerView = vimClient.CreateContainerViewAsync(
            vimClient.ServiceContent.rootFolder, objectTypes, true).GetAwaiter().GetResult();
        logger.Trace($"Created a ContainerView with id='{containerView.Reference}'");
        return containerView!;
    }

    public static PropertyFilterSpec CreateEntitiesPropertyFilterSpec(
        ContainerView view, PropertySpec[] propertySpecs)
    {
        return new PropertyFilterSpec()
        {
            objectSet = new[] {GetObjectSpecForViewItems(view)},
            propSet = propertySpecs
        };
    }

    private static ObjectSpec GetObjectSpecForViewItems(ContainerView containerView)
    {
        // skip = true leaves the view itself out of the results, while the traversal over path
        // 'view' with skip = false reports each object the view contains.
        return new ObjectSpec()
        {
            selectSet = new SelectionSpec[]
            {new TraversalSpec {path = "view", skip = false, type = containerView.Reference.type}},
            obj = containerView.Reference, skip = true
        };
    }
}
