/*
 * Reads an attribute's value with leading and trailing whitespace removed.
 */
using System.Xml.Linq;

namespace Daldario.Viis.Hypervisors.Common.Extensions.XDocumentParsing;

public static class XAttributeExtensions
{
    public static string GetTrimmedValue(this XAttribute xAttribute) =>
        xAttribute.Value.Trim();
}
