using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Data.Filtering;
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

        /// <summary>
        /// The query as EF6 can run it: one that calls what runs in memory (a custom function, a Like pattern)
        /// runs over its source's rows read into memory; any other stays as it is.
        /// </summary>
        public static IQueryable Rewrite(this IQueryable source)
        {
            var finder = new InMemoryRewriter(null, null);
            finder.Visit(source.Expression);
            if (!finder.RunsInMemory)
            {
                return source;
            }
            Expression root = source.Expression;
            while (root is MethodCallExpression call && call.Method.DeclaringType == typeof(Queryable))
            {
                root = call.Arguments[0];
            }
            IQueryable rows = source.Provider.CreateQuery(root);
            IQueryable memory = ((IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(rows.ElementType), rows)).AsQueryable();
            return memory.Provider.CreateQuery(new InMemoryRewriter(root, Expression.Constant(memory)).Visit(source.Expression));
        }

        public static IQueryable<T> Rewrite<T>(this IQueryable source)
        {
            return (IQueryable<T>)source.Rewrite();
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

        /// <summary>Finds calls that run in memory, and puts the rows in memory in place of the query's root.</summary>
        private sealed class InMemoryRewriter : ExpressionVisitor
        {
            private readonly Expression mRoot;
            private readonly Expression mRows;

            public InMemoryRewriter(Expression root, Expression rows)
            {
                mRoot = root;
                mRows = rows;
            }

            public bool RunsInMemory { get; private set; }

            public override Expression Visit(Expression node)
            {
                if (node != null && node == mRoot)
                {
                    return mRows;
                }
                if (node is MethodCallExpression call && (call.Method.DeclaringType == typeof(BinaryCriteria)
                    || typeof(ICustomFunctionOperator).IsAssignableFrom(call.Method.DeclaringType)))
                {
                    RunsInMemory = true;
                }
                return base.Visit(node);
            }
        }
    }
}
