/*
 * Builds and runs property-collector queries through fluent extensions on QueryBuilder: a caller
 * starts from a root object, adds traversal paths and property selections, then calls
 * PerformQueryOn with a session. Each select and traverse method changes the builder it receives
 * and returns that same builder, so the calls chain. The public PerformQueryOn reads every page
 * from the lazy private overload into a list and treats an empty result as a possible dropped
 * connection.
 */
namespace Daldario.Viis.Hypervisors.VmWare.Extensions
{
    using System.Collections.Generic;
    using System.Linq;

    using Common.Extensions;

    using VimApi;

    public static class QueryBuilderExtensions
    {
        /// <summary>
        /// The path is appended to the builder passed in, so no copy is made and earlier selections
        /// are kept.
        /// </summary>
        public static QueryBuilder ExploreTraversalPath(this QueryBuilder queryBuilder, TraversePath traversalPath)
        {
            queryBuilder.AppendTraverse(traversalPath);
            return queryBuilder;
        }

        public static QueryBuilder SelectPropertyValues(
            this QueryBuilder propertyFilterSpecBuilder,
            VmWareObjectType propertyOwnerType,
            string propertyName)
        {
            // The enum name is used as the server's type name.
            return propertyFilterSpecBuilder.SelectPropertyValues(propertyOwnerType.ToString(), propertyName);
        }

        public static QueryBuilder SelectPropertyValues(
            this QueryBuilder propertyFilterSpecBuilder,
            string propertyOwnerType,
            string propertyName)
        {
            // With all set to false, only the one named path is returned, and only for objects of
            // the given owner type.
            VimApi.PropertySpec propertySpecification =
                    new VimApi.PropertySpec
                    {
                        type = propertyOwnerType,
                        all = false,
                        pathSet = new[]
                        {
                            propertyName
                        }
                    };

            propertyFilterSpecBuilder.AddPropertySpecification(propertySpecification);

            return propertyFilterSpecBuilder;
        }

        public static QueryBuilder SelectPropertyValues(
            this QueryBuilder propertyFilterSpecBuilder,
            VmWareObjectType propertyOwnerType,
            params string[] propertyNames)
        {
            // Each name adds its own spec of the same owner type, so two names give two specs;
            // with no names the builder comes back unchanged.
            propertyFilterSpecBuilder = propertyNames.Aggregate(
                propertyFilterSpecBuilder,
                (current, propertyName) => current.SelectPropertyValues(
                    propertyOwnerType,
                    propertyName));
            return propertyFilterSpecBuilder;
        }

        public static IEnumerable<ObjectContent> PerformQueryOn(this QueryBuilder propertyFilterBuilder, VCenterSession vCenterSession)
        {
            // ToList forces every page to be fetched before the method returns, since the private
            // overload only fetches as it is enumerated.
            List<ObjectContent> objectContents =
                propertyFilterBuilder.PerformQueryOn(vCenterSession.Service, vCenterSession.Content).ToList();

            // An empty result may mean the session has dropped, so the connection is checked and
            // an error is thrown only if it is down; otherwise an empty result is returned.
            if (!objectContents.Any())
            {
                vCenterSession.ValidateConnection();

                if (!vCenterSession.IsConnected)
                {
                    throw new Core.Exceptions.DiagnosticsException(Core.ProblemCodes.DuplicateHypervisorSessionTimeoutContactingVmWareHypervisor);
                }
            }
            
            return objectContents;
        }

        /// <summary>
        /// Lazy: nothing is sent until enumeration starts, and each further page is fetched only as
        /// it is reached.
        /// </summary>
        private static IEnumerable<ObjectContent> PerformQueryOn(this QueryBuilder propertyFilterBuilder,
            VimPortType service,
            ServiceContent serviceContent)
        {
            // The filter is built when enumeration starts, so the query uses every spec added to
            // the builder up to that point.
            PropertyFilterSpec propertyFilterSpecification = propertyFilterBuilder.BuildPropertyFilter();

            RetrieveResult retrieveResult =
                service.RetrievePropertiesExAsync(
                    new RetrievePropertiesExRequest(serviceContent.propertyCollector,
                        new[] { propertyFilterSpecification },
                        new RetrieveOptions()))
                   .GetResult().returnval;

            while (retrieveResult != null)
            {
                foreach (ObjectContent objectContent in retrieveResult.objects)
                {
                    yield return objectContent;
                }

                // A null token means this was the last page.
                if (retrieveResult.token == null)
                {
                    break;
                }

                // Each continuation passes the token from the previous page; the loop also ends if
                // a continuation returns null.
                retrieveResult = service.ContinueRetrievePropertiesExAsync(serviceContent.propertyCollector, 
                        retrieveResult.token).GetResult();
            }
        }
    }
}
