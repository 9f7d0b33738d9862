/*
 * Thin ADO.NET helpers over Npgsql: each call opens a new connection, builds a command from the
 * SQL and an arguments object, runs it and disposes everything before returning. Query maps every
 * row through a delegate, Single keeps the first mapped row, Execute returns the affected row
 * count, and Get reads one column, turning database null into the type's default.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Npgsql;

namespace Renrilix.Partners.Domain.DbStore
{
    /// <summary>
    /// Runs SQL against PostgreSQL; every property of args is passed as the parameter @name.
    /// </summary>
    public static class PgStore
    {
        public static List<T> Query<T>(string connectionString, string sql, object args, Func<IDataRecord, T> map)
        {
            // All rows are read into the list before the reader and connection are disposed, so
            // map must not keep a reference to the record.
            using (var connection = new NpgsqlConnection(connectionString))
            using (var command = Command(connection, sql, args))
            using (var reader = command.ExecuteReader())
            {
                var list = new List<T>();
                while (reader.Read())
                    list.Add(map(reader));
                return list;
            }
        }

        /// <summary>
        /// Maps every row, then keeps the first; no rows gives default(T), null for classes and 0
        /// for int, which callers use as their not-found signal.
        /// </summary>
        public static T Single<T>(string connectionString, string sql, object args, Func<IDataRecord, T> map) =>
            Query(connectionString, sql, args, map).FirstOrDefault();

        public static int Execute(string connectionString, string sql, object args)
        {
            using (var connection = new NpgsqlConnection(connectionString))
            using (var command = Command(connection, sql, args))
                return command.ExecuteNonQuery();
        }

        public static T Get<T>(this IDataRecord record, string name)
        {
            var value = record[name];
            // The cast is an unboxing, so T must match the column's .NET type exactly: an int4
            // column read as long throws InvalidCastException.
            return value is DBNull ? default(T) : (T)value;
        }

        private static NpgsqlCommand Command(NpgsqlConnection connection, string sql, object args)
        {
            // The connection is opened here, so callers only have to dispose it.
            connection.Open();
            var command = new NpgsqlCommand(sql, connection);
            // A null args adds no parameters; null property values are sent as DBNull.
            foreach (var property in args?.GetType().GetProperties() ?? new System.Reflection.PropertyInfo[0])
                command.Parameters.AddWithValue(property.Name, property.GetValue(args) ?? DBNull.Value);
            return command;
        }
    }
}
