/*
 * Provides the path api/v1.0/AsyncActionStateChecker.CheckActionState for polling asynchronous
 * actions.
 */
using Daldario.Ksc.Management.Client.UrlBuilding.Base;

namespace Daldario.Ksc.Management.Client.UrlBuilding.Version_1_0_Classes
{
    internal class AsyncActionStateChecker : UrlPart
    {
        public AsyncActionStateChecker(UrlPart parent) : base(parent, "AsyncActionStateChecker")
        {
        }

        /// <summary>
        /// The property name becomes the method segment.
        /// </summary>
        public MethodUrlPart CheckActionState { get { return new MethodUrlPart(this); } }
    }
}
