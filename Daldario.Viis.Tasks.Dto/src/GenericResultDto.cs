/*
 * Wraps a typed task result so XmlSerializer writes it as raw XML. XmlEntity serializes Entity
 * again on every read, and setting a null element sets Entity to default(T).
 */
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Daldario.Viis.Tasks.Dto
{
    public class GenericResultDto<T>
    {
        [XmlIgnore]
        public T Entity { get; set; }

        [XmlAnyElement]
        public XElement XmlEntity
        {
            get
            {
                return Entity == null ? null : Entity.SerializeToXElement();
            }
            set
            {
                Entity = value == null ? default(T) : value.Deserialize<T>();
            }
        }
    }
}
