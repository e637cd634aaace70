// Stand-in for DevExpress (DevExpress.Data.Linq): the source of a grid's rows that reads the rows of an Entity Framework
// query, once, without its context tracking them: the grid shows them and writes nothing back.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;

namespace DevExpress.Data.Linq
{
    public class GetQueryableEventArgs : EventArgs
    {
        public string KeyExpression { get; set; }

        public IQueryable QueryableSource { get; set; }
    }

    public class EntityInstantFeedbackSource : ReadOnlyCollection<object>
    {
        public EntityInstantFeedbackSource(Action<GetQueryableEventArgs> getQueryable) : base(Read(getQueryable))
        {
        }

        private static IList<object> Read(Action<GetQueryableEventArgs> getQueryable)
        {
            var args = new GetQueryableEventArgs();
            getQueryable(args);
            return args.QueryableSource.AsNoTracking().Cast<object>().ToList();
        }
    }
}
