// Stand-in for the SQLite wrapper library's SQLiteDatabase (the members OnlineToyDatabase calls):
// opens a database file through Microsoft.Data.Sqlite and runs queries on it.
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace SQLite
{
    public sealed class SQLiteDatabase : IDisposable
    {
        readonly SqliteConnection connection;

        public SQLiteDatabase(string path, bool readOnly)
        {
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = path,
                Mode = readOnly ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWrite,
                Pooling = false
            };
            connection = new SqliteConnection(builder.ToString());
            connection.Open();
        }

        /// <summary>Runs the query and returns the first column of every row, converted to T.</summary>
        public T[] QueryMultiple<T>(string sql)
        {
            var values = new List<T>();
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        values.Add(reader.IsDBNull(0) ? default(T) : (T)Convert.ChangeType(reader.GetValue(0), typeof(T)));
                }
            }
            return values.ToArray();
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }
}
