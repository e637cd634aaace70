using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Sydevan.Data.Business;

namespace Sydevan.Data.Dynamic
{
    /// <summary>
    /// Queries over the dynamic data: every column of a set's rows, filtered by a criteria string, read into memory.
    /// </summary>
    public static class QueryExtensions
    {
        public static IQueryable SelectAll(this IQueryable source)
        {
            return source;
        }

        public static IQueryable Where(this IQueryable source, string criteria)
        {
            return CriteriaFilter.Apply(source, criteria);
        }

        /// <summary>The rows as views: each stored property of TView takes the row's property of the same name.</summary>
        public static IQueryable<TView> CreateProjection<TView>(this IQueryable source) where TView : new()
        {
            ParameterExpression row = Expression.Parameter(source.ElementType, "row");
            IEnumerable<MemberBinding> bindings = Context.GetRules(typeof(TView)).GetDefinedProperties()
                .Where(p => source.ElementType.GetProperty(p.Name)?.PropertyType == p.PropertyType)
                .Select(p => Expression.Bind(p, Expression.Property(row, p.Name)));
            LambdaExpression selector = Expression.Lambda(Expression.MemberInit(Expression.New(typeof(TView)), bindings), row);
            return (IQueryable<TView>)source.Provider.CreateQuery(Expression.Call(
                typeof(Queryable), nameof(Queryable.Select), new[] { source.ElementType, typeof(TView) },
                source.Expression, Expression.Quote(selector)));
        }

        /// <summary>The element type of the query's source: for a query of views, the type of the rows they are views of.</summary>
        public static Type GetSourceType(this IQueryable query)
        {
            Expression source = query.Expression;
            while (source is MethodCallExpression call)
            {
                source = call.Object ?? call.Arguments[0];
            }
            return source.Type.GetInterfaces().Append(source.Type)
                .First(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IQueryable<>)).GetGenericArguments()[0];
        }

        public static List<object> ToLocalList(this IQueryable source)
        {
            return source.Cast<object>().ToList();
        }
    }
}
