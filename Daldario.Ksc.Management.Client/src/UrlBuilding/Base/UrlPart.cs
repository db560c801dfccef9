/*
 * Models an endpoint path as a chain of named segments, each knowing its parent. UrlPart joins
 * segments with "/", while MethodUrlPart appends the final method name with "." to its parent's
 * path. Equality and hashing go through the rendered string.
 */
using System.Runtime.CompilerServices;

namespace Daldario.Ksc.Management.Client.UrlBuilding.Base
{
    internal class MethodUrlPart : UrlPart
    {
        /// <summary>
        /// When used from a property getter, CallerMemberName supplies the property's name as the
        /// method segment.
        /// </summary>
        public MethodUrlPart(UrlPart parent, [CallerMemberName] string part = null) : base(parent, part)
        {
            if (parent == null)
            {
                throw new System.ArgumentNullException(nameof(parent));
            }
        }

        public override string ToString()
        {
            // For example, a part named AddGroup under api/v1.0/HostGroup renders as
            // api/v1.0/HostGroup.AddGroup.
            return $"{Parent}.{Part}";
        }
    }

    public class UrlPart
    {
        protected readonly UrlPart Parent;
        protected readonly string Part;

        public UrlPart(UrlPart parent, [CallerMemberName] string part = null)
        {
            Parent = parent;
            Part = part;
        }

        public override string ToString()
        {
            // A root part with a null parent renders as just its own name; each child adds "/" and
            // its name.
            return (Parent == null ? "" : $"{Parent}/") + Part;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Any object whose ToString gives the same text counts as equal, including objects of
            // other types.
            return ToString() == obj.ToString();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }
}
