/*
 * Provides the session paths under api/v1.0/Session for starting, ending and pinging a session.
 */
using Daldario.Ksc.Management.Client.UrlBuilding.Base;

namespace Daldario.Ksc.Management.Client.UrlBuilding.Version_1_0_Classes
{
    internal class Session : UrlPart
    {
        public Session(UrlPart parent) : base(parent, "Session")
        {
        }

        /// <summary>
        /// Each getter returns a new MethodUrlPart named after the property.
        /// </summary>
        public MethodUrlPart StartSession { get { return new MethodUrlPart(this); } }
        public MethodUrlPart EndSession { get { return new MethodUrlPart(this); } }
        public MethodUrlPart Ping { get { return new MethodUrlPart(this); } }
    }
}
