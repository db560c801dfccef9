/*
 * Wraps a libvirt domain metadata element that records an SVM version, either building a new one
 * or reading the version back. Reading supports two layouts: element children, where a version
 * child is looked up under the current namespace with a second namespace as fallback, and a plain
 * text value matched by a title regex. Both paths return an empty Maybe when no version is found.
 */
using System;
using System.Xml.Linq;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Common.Extensions.XDocumentParsing;
using Daldario.Viis.Hypervisors.Kvm.Common.Deployment;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Libvirt
{
    public class MetadataDomainDeclarationNode
    {
        private const string Name = "metadata";
        private const string SvmVersionNodeNamespace = "urn:daldario:virtualization-light-agent:svm";

        public static MetadataDomainDeclarationNode Create(Version withSvmVersion)
        {
            var node = new XElement(Name);
            // Create(new Version(1, 2)) yields a metadata element with one svm:version child whose
            // text is 1.2; the xmlns:svm attribute fixes the prefix used when serialised.
            var versionNode = new XElement(XNamespace.Get(SvmVersionNodeNamespace) + "version", withSvmVersion);
            versionNode.SetAttributeValue(XNamespace.Xmlns + "svm", SvmVersionNodeNamespace);
            node.Add(versionNode);

            return new MetadataDomainDeclarationNode(node);
        }

        public static MetadataDomainDeclarationNode Create(XElement metadataNode)
        {
            // The comparison is against an unqualified name, so a metadata element in any
            // namespace is rejected.
            if (metadataNode.Name != Name)
            {
                throw new ArgumentException(
                    $"Name of provided node ({metadataNode.Name}) " + 
                    "does not equal to the expected 'metadata' value.");
            }

            return new MetadataDomainDeclarationNode(metadataNode);
        }

        private MetadataDomainDeclarationNode(XElement metadataNode)
        {
            Node = metadataNode;
        }

        public Maybe<Version> GetSvmVersion(IComponentLogger logger, string name)
        {
            // A node without child elements can carry the version only as text, so it goes to the
            // legacy regex path.
            if (!Node.HasElements)
            {
                return TryGetSvmVersionDirectlyFromValue(Node);
            }

            return TryGetSvmVersionFromCorrespondingChild(Node, logger, name);
        }

        public XElement Node { get; }

        private static Maybe<Version> TryGetSvmVersionFromCorrespondingChild(
            XElement ofMetadataNode, IComponentLogger logger, string name)
        {
            // If neither namespace holds a version child, the result is an empty Maybe.
            var svmVersionNode = ofMetadataNode.SingleOrDefaultChild(XName.Get("version", SvmVersionNodeNamespace)) 
                                 ?? ofMetadataNode.SingleOrDefaultChild(XName.Get("version", "https://www.daldario.com/small-to-medium-business-security/virtualization-light-agent"));

            try
            {
                return svmVersionNode != null ? Version.Parse(svmVersionNode.Value) : (Version?)null;
            }
            catch(Exception ex)
            {
                // A malformed version such as 1.x is logged at debug level and reported as absent
                // instead of thrown.
                logger.Debug($"Error: Failed to parse version '{svmVersionNode?.Value}' for '{name}' with exception:\n{ex}");
                return (Version?)null;
            }
        }

        [Obsolete("Provided for the ability to detect SVM versions on products with version 4.0 and earlier. " +
                  "Starting from the 1.3.x version Libvirt has cut support of plain text values for the metadata node: " +
                  "https://libvirt.org/formatdomain.html#elementsMetadata.")]
        private static Maybe<Version> TryGetSvmVersionDirectlyFromValue(XElement ofMetadataNode)
        {
            var match = KvmDeploymentConstants.SvmTitleRegex.Match(ofMetadataNode.Value);
            if(!match.Success)
            {
                return (Version?)null;
            }

            // Unlike the child path, a parse failure here is not caught and propagates to the
            // caller.
            return Version.Parse(match.GetValueOfGroup("version"));
        }
    }
}
