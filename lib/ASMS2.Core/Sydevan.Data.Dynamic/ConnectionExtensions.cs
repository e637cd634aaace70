using System;
using System.Data;
using System.Data.Common;

namespace Sydevan.Data.Dynamic
{
    /// <summary>
    /// Commands on a connection that may or may not be open: one closed is opened for the work and closed again.
    /// </summary>
    public static class ConnectionExtensions
    {
        public static T WhileOpen<T>(this DbConnection connection, Func<T> work)
        {
            bool wasOpen = connection.State == ConnectionState.Open;
            if (!wasOpen)
            {
                connection.Open();
            }
            try
            {
                return work();
            }
            finally
            {
                if (!wasOpen)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>The rows the command reads.</summary>
        public static DataTable ReadTable(this DbCommand command)
        {
            var table = new DataTable();
            using (DbDataReader reader = command.ExecuteReader())
            {
                table.Load(reader);
            }
            return table;
        }
    }
}
