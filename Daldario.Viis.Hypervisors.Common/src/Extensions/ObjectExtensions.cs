/*
 * Calls a generic method with type arguments chosen at run time.
 */
using System;
using System.Linq.Expressions;

namespace Daldario.Viis.Hypervisors.Common.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// The lambda body must be a method call; its generic definition is rebuilt with withTypes
        /// and invoked on target, so x =&gt; x.M&lt;object&gt;() with typeof(int) calls
        /// M&lt;int&gt;; a non-generic method fails at GetGenericMethodDefinition.
        /// </summary>
        public static T InvokeGeneric<TTarget, T>(this TTarget target,
                                                  Expression<Func<TTarget, T>> method,
                                                  Type[] withTypes, object[] withArguments = null)
            => (T)((MethodCallExpression)method.Body).Method
                                                        .GetGenericMethodDefinition()
                                                        .MakeGenericMethod(withTypes)
                                                        .Invoke(target, withArguments);
    }
}
