using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Data.Sqlite;
using Xunit;

namespace INSERTTODB.Tests
{
    // Runs the built program in a fresh folder holding config.txt, data.csv and TESTDB.db.
    public class ProgramTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("inserttodb").FullName;

        public ProgramTests()
        {
            Sql("CREATE TABLE People (Id INT NOT NULL, Name VARCHAR(100), Joined DATETIME)");
            // A blank line in the config defines no column.
            Write("config.txt", "TableName,People\nColumn,Type\nId,Int32\n\nName,String\nJoined,DateTime\n");
        }

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LoadsTheRowsThatMatchTheConfig()
        {
            Write("data.csv", "Id,Name,Joined\n"
                + "1,\"Lee, Bo\",2024-01-15\n"
                + "2,\"Say \"\"hi\"\"\",2024-02-01\n"
                + "3,  Cy  ,2024-03-10\n"
                + "4,Di,not a date\n"
                + "5,Ed\n"
                + "7,Gina,\n");

            string output = RunProgram();

            Assert.Contains("Skipping row: column count mismatch.", output);
            Assert.Contains("Data inserted successfully.", output);
            Assert.Equal(new[]
            {
                "1|Lee, Bo|2024-01-15 00:00:00",
                "2|Say \"hi\"|2024-02-01 00:00:00",
                "3|Cy|2024-03-10 00:00:00",
                "4|Di|NULL",
                "7|Gina|NULL",
            }, Sql("SELECT Id, Name, Joined FROM People ORDER BY Id"));
        }

        [Fact]
        public void WritesNothingWithoutData()
        {
            Assert.Contains("CSV or config file missing.", RunProgram());
            Assert.Empty(Sql("SELECT * FROM People"));
        }

        [Fact]
        public void ReportsAFailedInsertAndWritesNothing()
        {
            // With no TableName line the rows go to DefaultTableName, which the database lacks.
            Write("config.txt", "Table,People\nColumn,Type\nId,Int32\nName,String\nJoined,DateTime\n");
            Write("data.csv", "Id,Name,Joined\n1,Ann,2024-01-15\n");

            Assert.Contains("Error inserting data: ", RunProgram());
            Assert.Empty(Sql("SELECT * FROM People"));
        }

        private void Write(string name, string text) => File.WriteAllText(Path.Combine(folder, name), text);

        private string RunProgram()
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "program", "INSERTTODB.dll"))
            {
                WorkingDirectory = folder,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        // Runs a statement on TESTDB.db; each row comes back as its values joined by '|'.
        private List<string> Sql(string statement)
        {
            var rows = new List<string>();
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "TESTDB.db")))
            {
                connection.Open();
                using (var reader = new SqliteCommand(statement, connection).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var values = new string[reader.FieldCount];
                        for (int i = 0; i < values.Length; i++)
                        {
                            values[i] = reader.IsDBNull(i) ? "NULL" : reader.GetValue(i).ToString();
                        }
                        rows.Add(string.Join("|", values));
                    }
                }
            }
            return rows;
        }
    }
}
