/*
 * Saves an XDocument into a memory stream that can be read from the start.
 */
using System.IO;
using System.Xml.Linq;

namespace Daldario.Viis.Hypervisors.Common.Extensions;

public static class XDocumentExtensions
{
    public static Stream ToStream(this XDocument xDocument)
    {
        var result = new MemoryStream();
        xDocument.Save(result);
        // Save leaves the position at the end, so without this rewind a reader would get no data.
        result.Position = 0;
        return result;
    }
}
