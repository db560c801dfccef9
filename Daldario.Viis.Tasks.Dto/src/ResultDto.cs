/*
 * Holds a task result either as an object or as its XML form. Setting one clears the other, and
 * reading XmlEntity serializes the object once and caches it.
 */
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Daldario.Viis.Tasks.Dto
{
    [XmlRootAttribute("result")]
    public class ResultDto
    {
        [XmlIgnore]
        private XElement _xmlEntity { get; set; }

        [XmlIgnore]
        private object _entity { get; set; }

        [XmlIgnore]
        public object Entity
        {
            set
            {
                _entity = value;
                _xmlEntity = null;
            }
        }

        /// <summary>
        /// Returns the stored object when it is already a T. Otherwise it deserializes the cached
        /// XML, which is null if XmlEntity was never read or set.
        /// </summary>
        public T EntityCast<T>()
            where T : class
        {
            if (_entity is T castResult)
            {
                return castResult;
            }

            return _xmlEntity?.Deserialize<T>();
        }

        [XmlAnyElement]
        public XElement XmlEntity
        {
            get
            {
                if (_xmlEntity == null)
                    _xmlEntity = _entity?.SerializeToXElement();

                return _xmlEntity;
            }

            set
            {
                _xmlEntity = value;
                _entity = null;
            }
        }
    }
}
