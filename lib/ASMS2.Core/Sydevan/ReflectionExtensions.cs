using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Sydevan
{
    public static class ReflectionExtensions
    {
        /// <summary>The method that the expression calls on the instance's type, e.g. x => x.Handler(null, null).</summary>
        public static MethodInfo GetMethodInfo<T>(T instance, Expression<Action<T>> call)
        {
            return ((MethodCallExpression)call.Body).Method;
        }
    }
}
