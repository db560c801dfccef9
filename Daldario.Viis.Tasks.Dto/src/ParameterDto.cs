/*
 * Holds one task parameter as a key/value pair, written as key and value in JSON and as XML
 * attributes.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Daldario.Viis.Tasks.Dto
{
    [XmlRootAttribute("parameter")]
    public class ParameterDto
    {
        [JsonPropertyName("key")]
        [XmlAttribute("key")]
        public string Key { get; set; }

        [JsonPropertyName("value")]
        [XmlAttribute("value")]
        public string Value { get; set; }
    }
}
