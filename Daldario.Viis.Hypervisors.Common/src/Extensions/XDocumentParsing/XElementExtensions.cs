/*
 * XElement accessors that either throw ArgumentException when something is missing or return an
 * optional value.
 */
using System;
using System.Xml.Linq;

namespace Daldario.Viis.Hypervisors.Common.Extensions.XDocumentParsing;

public static class XElementExtensions
{
    #region Attribute values

    /// <summary>
    /// XElement.Value joins the text of all descendant nodes, so nested children's text is
    /// included.
    /// </summary>
    public static string GetTrimmedValue(this XElement xElement) =>
        xElement.Value.Trim();

    /// <summary>
    /// An attribute that is present but empty returns an empty string and does not throw.
    /// </summary>
    public static string AttributeValue(this XElement element, string attributeName) =>
        element.Attribute(attributeName)?.Value ??
        throw new ArgumentException($"Failed to get attribute '{attributeName}");

    public static bool AttributeIsDefined(this XElement element, string attributeName) =>
        element.Attribute(attributeName) is not null;

    /// <summary>
    /// A missing attribute gives a Maybe built from null.
    /// </summary>
    public static Maybe<string> AttributeValueOrDefault(this XElement element, string attributeName) =>
        new(element.Attribute(attributeName)?.Value);

    #endregion

    #region Single nested element getters

    /// <summary>
    /// Element returns the first matching child, so duplicates are accepted here, unlike in
    /// SingleChild.
    /// </summary>
    public static XElement ElementOrThrow(this XElement element, XName name) =>
        element.Element(name) ??
        throw new ArgumentException($"Failed to get XML element '{name}' for element '{element.Name}'");

    #endregion

    #region Single nested attribute getters

    public static XAttribute AttributeOrThrow(this XElement element, XName name) =>
        element.Attribute(name) ??
        throw new ArgumentException($"Failed to get XML attribute '{name}' for element '{element.Name}'");

    #endregion
}
