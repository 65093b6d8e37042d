// Stand-in for SQL Server's client, System.Data.SqlClient, compiled in place of it with -p:SqlStandIn=true.
// No SQL Server runs here: the connection string's Database names a SQLite file <Database>.db in the
// working folder, and the rows go there through Microsoft.Data.Sqlite. Only the members Program.cs calls.
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection : IDisposable
    {
        internal readonly SqliteConnection Sqlite;

        public SqlConnection(string connectionString)
        {
            var settings = new DbConnectionStringBuilder { ConnectionString = connectionString };
            // Like a server, this opens a database that is there and creates none.
            Sqlite = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = settings["Database"] + ".db",
                Mode = SqliteOpenMode.ReadWrite
            }.ToString());
        }

        public void Open() => Sqlite.Open();

        public void Dispose() => Sqlite.Dispose();
    }

    public class SqlBulkCopy : IDisposable
    {
        private readonly SqlConnection connection;

        public SqlBulkCopy(SqlConnection connection) => this.connection = connection;

        public string DestinationTableName { get; set; }

        // Source column name to destination column name.
        public Dictionary<string, string> ColumnMappings { get; } = new Dictionary<string, string>();

        // Inserts every row in one transaction; a missing table or column fails with SQLite's own error.
        public void WriteToServer(DataTable table)
        {
            var mappings = ColumnMappings.ToList();
            using (var transaction = connection.Sqlite.BeginTransaction())
            using (var command = connection.Sqlite.CreateCommand())
            {
                command.CommandText = "INSERT INTO " + Quote(DestinationTableName)
                    + " (" + string.Join(", ", mappings.Select(m => Quote(m.Value))) + ")"
                    + " VALUES (" + string.Join(", ", mappings.Select((m, i) => "$p" + i)) + ")";
                foreach (DataRow row in table.Rows)
                {
                    command.Parameters.Clear();
                    for (int i = 0; i < mappings.Count; i++)
                    {
                        command.Parameters.AddWithValue("$p" + i, row[mappings[i].Key]);
                    }
                    command.ExecuteNonQuery();
                }
                transaction.Commit();
            }
        }

        private static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        public void Dispose() { }
    }
}
