/*
 * Child-element lookups on an XElement or XDocument root, which either require exactly one
 * matching child or allow none.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Daldario.Viis.Hypervisors.Common.Extensions.XDocumentParsing;

public static class XContainerExtensions
{
    /// <summary>
    /// A null element throws ArgumentException. Single throws InvalidOperationException when there
    /// are zero or several matches.
    /// </summary>
    public static XElement SingleChild(this XElement element, XName withName) =>
        element?.Elements(withName).Single()
        ?? throw new ArgumentException("Failed to get single child element as root element is null");

    /// <summary>
    /// A null document or root throws ArgumentException. Otherwise the lookup goes to the element
    /// overload.
    /// </summary>
    public static XElement SingleChild(this XDocument document, XName withName) =>
        document?.Root?.SingleChild(withName)
        ?? throw new ArgumentException("Failed to get single child element as the root of XML document is null");

    /// <summary>
    /// A null element gives null, and so does a missing child. Several matches still throw
    /// InvalidOperationException.
    /// </summary>
    public static XElement SingleOrDefaultChild(this XElement element, XName withName) =>
        element?.Elements(withName).SingleOrDefault();

    /// <summary>
    /// Only a missing root is turned into ArgumentException.
    /// </summary>
    public static XElement SingleOrDefaultChild(this XDocument document, XName withName) =>
        (document.Root
        ?? throw new ArgumentException("Failed to get single child or default element as the root of XML document is null"))
        .SingleOrDefaultChild(withName);
}
